/*
 * Defines a data contract for UseEnv that carries a list of Data items, the uId and mId strings
 * and an optional retVal. The retVal is held as a nullable field: reading it while unset yields
 * retVal.OK, and retValSpecified reports whether a value was set. XmlSerializer uses that flag to
 * decide whether to write retVal. All XML conversion goes through one lazily created XmlSerializer
 * shared by the class. The bool-returning Deserialize and LoadFromFile overloads wrap the throwing
 * ones and hand back the caught exception instead. SaveToFile writes the text from Serialize, and
 * LoadFromFile reads a whole file and passes it to Deserialize(string).
 */
#pragma warning disable 1591

namespace Torrolin.BasicCommunicationManager {
    using System;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    
    /// <summary>
    /// XmlSerializer ignores these attributes, so Serialize writes a root element named after the
    /// class, without this namespace; only DataContractSerializer uses the name and namespace given
    /// here.
    /// </summary>
    [DataContractAttribute(Name="UseEnv", Namespace="http://www.torrolin.eu/public/intui_DMLMS.xsd")]
    public class UseEnv   {
        
        /// <summary>
        /// Non-null after construction unless a caller assigns null through the Data setter.
        /// </summary>
        private System.Collections.Generic.List< Data> dataField;
        
        private string uIdField;
        
        private string mIdField;
        
        /// <summary>
        /// Null means retVal was never set or was cleared through retValSpecified.
        /// </summary>
        private System.Nullable<retVal> retValField;
        

        public UseEnv()         {
			// The list is created here so callers can add items to Data straight away.
			this.dataField = new List<Data>();
        }


        [DataMemberAttribute()]
        public System.Collections.Generic.List<Data> Data{
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
        

        [DataMemberAttribute()]
        public string uId {
            get {
                return this.uIdField;
            }
            set {
                this.uIdField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string mId {
            get {
                return this.mIdField;
            }
            set {
                this.mIdField = value;
            }
        }
        
        [DataMemberAttribute()]
        public retVal retVal {
            get {
                // An unset value reads back as OK, so this getter alone cannot tell an explicit OK
                // from no value; use retValSpecified for that.
                if ((this.retValField.HasValue == false)) {
                    return retVal.OK;
                }
                return this.retValField.Value;
            }
            set {
                this.retValField = value;
            }
        }
        
        /// <summary>
        /// XmlIgnore keeps the flag from being written as its own element, while XmlSerializer
        /// still consults it by its name to decide whether retVal is written.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [DataMemberAttribute()]
        public bool retValSpecified
        {
            get {
                return this.retValField.HasValue;
            }
            set {
                // Only false has an effect. After retVal is set, assigning true changes nothing,
                // while false clears the field so retVal reads back as OK and is not serialized.
                if ((value == false)) {
                    this.retValField = null;
                }
            }
        }
        
        private static System.Xml.Serialization.XmlSerializer serializer;
        private static System.Xml.Serialization.XmlSerializer Serializer
        {
            get
            {
                // Built on first use and then reused, because constructing an XmlSerializer
                // generates serialization code for the type, which is costly to repeat.
                if ((serializer == null))
                {
                    serializer = new System.Xml.Serialization.XmlSerializer(typeof(UseEnv));
                }
                return serializer;
            }
        }
        
        #region Serialize/Deserialize
        /// <summary>
        /// Serializes current UseEnv object into an XML document
        /// </summary>
        /// <returns>string XML value</returns>
        public virtual string Serialize() {
            System.IO.StreamReader streamReader = null;
            System.IO.MemoryStream memoryStream = null;
            try {
                memoryStream = new System.IO.MemoryStream();
                Serializer.Serialize(memoryStream, this);
                // Writing leaves the position at the end, so without rewinding ReadToEnd would
                // return an empty string.
                memoryStream.Seek(0, System.IO.SeekOrigin.Begin);
                streamReader = new System.IO.StreamReader(memoryStream);
                return streamReader.ReadToEnd();
            }
            finally {
                if ((streamReader != null)) {
                    // Disposing the reader also disposes the memory stream, and the second Dispose
                    // below is harmless.
                    streamReader.Dispose();
                }
                if ((memoryStream != null)) {
                    memoryStream.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Deserializes workflow markup into an UseEnv object
        /// </summary>
        /// <param name="xml">string workflow markup to deserialize</param>
        /// <param name="obj">Output UseEnv object</param>
        /// <param name="exception">output Exception value if deserialize failed</param>
        /// <returns>true if this XmlSerializer can deserialize the object; otherwise, false</returns>
        public static bool Deserialize(string xml, out UseEnv obj, out System.Exception exception) {
            exception = null;
            // On failure obj stays null and exception holds the cause; on success exception stays
            // null.
            obj = default(UseEnv);
            try {
                obj = Deserialize(xml);
                return true;
            }
            catch (System.Exception ex) {
                exception = ex;
                return false;
            }
        }

        public static bool Deserialize(string xml, out UseEnv obj) {
            System.Exception exception = null;
            // Same as the three-argument overload, but the exception is discarded.
            return Deserialize(xml, out obj, out exception);
        }
        
        public static UseEnv Deserialize(string xml) {
            System.IO.StringReader stringReader = null;
            try {
                stringReader = new System.IO.StringReader(xml);
                // Malformed XML, or XML that does not match the type, makes Serializer.Deserialize
                // throw; the bool overloads catch that exception.
                return ((UseEnv)(Serializer.Deserialize(System.Xml.XmlReader.Create(stringReader))));
            }
            finally {
                if ((stringReader != null)) {
                    stringReader.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Deserializes workflow markup into an UseEnv object
        /// </summary>
        /// <param name="s">Stream object to deserialize</param>
        /// <returns>the deserialized UseEnv object</returns>
        public static UseEnv Deserialize(System.IO.Stream s) {
            // Reads from the stream's current position and does not close it; the caller keeps
            // ownership of the stream.
            return ((UseEnv)(Serializer.Deserialize(s)));
        }
        #endregion
        
        #region SaveToFile
        /// <summary>
        /// Serializes current UseEnv object into file
        /// </summary>
        /// <param name="fileName">full path of outupt xml file</param>
        /// <param name="exception">output Exception value if failed</param>
        /// <returns>true if can serialize and save into file; otherwise, false</returns>
        public virtual bool SaveToFile(string fileName, out System.Exception exception) {
            exception = null;
            try {
                SaveToFile(fileName);
                return true;
            }
            catch (System.Exception ex) {
                exception = ex;
                return false;
            }
        }
        
        public virtual void SaveToFile(string fileName) {
            System.IO.StreamWriter streamWriter = null;
            try {
                // Serializing before the file is created means a serialization failure leaves any
                // existing file untouched.
                string xmlString = Serialize();
                System.IO.FileInfo xmlFile = new System.IO.FileInfo(fileName);
                // CreateText creates the file or overwrites an existing one, and WriteLine adds a
                // trailing line break after the XML.
                streamWriter = xmlFile.CreateText();
                streamWriter.WriteLine(xmlString);
                streamWriter.Close();
            }
            finally {
                if ((streamWriter != null)) {
                    // Runs after the explicit Close on success, and closing an already closed
                    // writer again is harmless; on failure this is the only cleanup.
                    streamWriter.Dispose();
                }
            }
        }
        #endregion
        
        #region LoadFromFile
        /// <summary>
        /// load UseEnv object from an xml file
        /// </summary>
        /// <param name="fileName">Xml file name</param>
        /// <param name="obj">Output UseEnv object</param>
        /// <param name="exception">output Exception value if failed</param>
        /// <returns>true if can load the file; otherwise, false</returns>
        public static bool LoadFromFile(string fileName, out UseEnv obj, out System.Exception exception) {
            exception = null;
            obj = default(UseEnv);
            try {
                obj = LoadFromFile(fileName);
                return true;
            }
            catch (System.Exception ex) {
                exception = ex;
                return false;
            }
        }

        public static bool LoadFromFile(string fileName, out UseEnv obj) {
            System.Exception exception = null;
            return LoadFromFile(fileName, out obj, out exception);
        }
        
        public static UseEnv LoadFromFile(string fileName) {
            System.IO.FileStream file = null;
            System.IO.StreamReader sr = null;
            try {
                // Opens the file read-only; a missing file throws here, and the bool overloads
                // turn that into a false result.
                file = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                sr = new System.IO.StreamReader(file);
                string xmlString = sr.ReadToEnd();
                sr.Close();
                file.Close();
                // The file is fully read and closed before parsing, so a parse error does not keep
                // the file open.
                return Deserialize(xmlString);
            }
            finally {
                if ((file != null)) {
                    file.Dispose();
                }
                if ((sr != null)) {
                    sr.Dispose();
                }
            }
        }
        #endregion
    }
}

#pragma warning restore 1591
