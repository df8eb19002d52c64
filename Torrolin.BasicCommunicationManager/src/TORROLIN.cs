/*
 * Holds the root document of the exchanged XML format and converts it to and from strings, streams
 * and files. Every section starts as an empty list or a new object, so a freshly built instance
 * has no null sections. All conversions go through one XmlSerializer that is created on first use
 * and then reused. Each load or deserialize call comes in a throwing form and in try-forms that
 * return false and hand back the caught exception.
 */
namespace Torrolin.BasicCommunicationManager {
    using System.Xml.Serialization;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using System.Runtime.Serialization;


	/// <summary>
	/// These DataContract and DataMember marks govern data contract serialization; the methods
	/// below use XmlSerializer, which maps the public read-write properties instead.
	/// </summary>
	[DataContract(Name = "TORROLIN", Namespace = "http://schemas.example/public/intui_DMLMS.xsd")]
    public class TORROLIN {
        
        private LmsProfile lmsProfileField;
        
        private List<Learner> learnerField;
        
        private List<Learners> learnersField;
        
        private List<LoMapping> loMappingField;
        
        private Authentication authenticationField;
        
        private List<Tug> tugField;
        
        private List<Lore> loreField;
        
        private List<UsePerf> usePerfField;
        
        private List<UseEnv> useEnvField;

        /// <summary>
        /// Built lazily by Serializer; creating an XmlSerializer for a type is costly, so all calls
        /// share one instance.
        /// </summary>
        private static XmlSerializer serializer;



		/// <summary>
		/// Fills every section up front so callers can add items right away without checking for
		/// null.
		/// </summary>
		public TORROLIN()
		{
			this.useEnvField = new List<UseEnv>();
			this.usePerfField = new List<UsePerf>();
			this.loreField = new List<Lore>();
			this.tugField = new List<Tug>();
			this.authenticationField = new Authentication();
			this.loMappingField = new List<LoMapping>();
			this.learnersField = new List<Learners>();
			this.learnerField = new List<Learner>();
			this.lmsProfileField = new LmsProfile();
		}

		[DataMember]
        public LmsProfile LmsProfile {
            get {
                return this.lmsProfileField;
            }
            set {
                this.lmsProfileField = value;
            }
        }
        
		[DataMember]
        public List<Learner> Learner {
            get {
                return this.learnerField;
            }
            set {
                this.learnerField = value;
            }
        }
        
		[DataMember]
        public List<Learners> Learners {
            get {
                return this.learnersField;
            }
            set {
                this.learnersField = value;
            }
        }
        
		[DataMember]
        public List<LoMapping> LoMapping {
            get {
                return this.loMappingField;
            }
            set {
                this.loMappingField = value;
            }
        }
        
		[DataMember]
        public Authentication Authentication {
            get {
                return this.authenticationField;
            }
            set {
                this.authenticationField = value;
            }
        }
        
		[DataMember]
        public List<Tug> Tug {
            get {
                return this.tugField;
            }
            set {
                this.tugField = value;
            }
        }
        
		[DataMember]
        public List<Lore> Lore {
            get {
                return this.loreField;
            }
            set {
                this.loreField = value;
            }
        }
        
		[DataMember]
        public List<UsePerf> UsePerf {
            get {
                return this.usePerfField;
            }
            set {
                this.usePerfField = value;
            }
        }
        
		[DataMember]
        public List<UseEnv> UseEnv {
            get {
                return this.useEnvField;
            }
            set {
                this.useEnvField = value;
            }
        }

        private static XmlSerializer Serializer {
            get {
                if ((serializer == null)) {
                    serializer = new XmlSerializer(typeof(TORROLIN));
                }
                return serializer;
            }
        }

        /// <summary>
        /// Writes the XML into a memory stream, rewinds it, and reads it all back as text; without
        /// the Seek the reader would start at the end and return an empty string.
        /// </summary>
        public virtual string Serialize() {
            using (MemoryStream memoryStream = new MemoryStream()) {
                Serializer.Serialize(memoryStream, this);
                memoryStream.Seek(0, SeekOrigin.Begin);
                using (StreamReader streamReader = new StreamReader(memoryStream)) {
                    return streamReader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// On success obj holds the result and exception is null; on any failure obj stays null,
        /// the caught exception is handed back, and false is returned.
        /// </summary>
        public static bool Deserialize(string xml, out TORROLIN obj, out Exception exception) {
            exception = null;
            obj = null;
            try {
                obj = Deserialize(xml);
                return true;
            }
            catch (Exception ex) {
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// Same as the three-argument form but drops the exception, leaving only the true or false
        /// result.
        /// </summary>
        public static bool Deserialize(string xml, out TORROLIN obj) {
            Exception exception = null;
            return Deserialize(xml, out obj, out exception);
        }

        /// <summary>
        /// Wraps the text in an XmlReader; malformed XML or a root element that does not match this
        /// type makes the serializer throw.
        /// </summary>
        public static TORROLIN Deserialize(string xml) {
            using (StringReader stringReader = new StringReader(xml)) {
                return ((TORROLIN)(Serializer.Deserialize(XmlReader.Create(stringReader))));
            }
        }

        /// <summary>
        /// Reads from the stream's current position and neither rewinds nor closes it, so the
        /// caller keeps ownership of the stream.
        /// </summary>
        public static TORROLIN Deserialize(Stream s) {
            return ((TORROLIN)(Serializer.Deserialize(s)));
        }

        /// <summary>
        /// Try-form of SaveToFile: returns false with the caught exception instead of throwing.
        /// </summary>
        public virtual bool SaveToFile(string fileName, out Exception exception) {
            exception = null;
            try {
                SaveToFile(fileName);
                return true;
            }
            catch (Exception e) {
                exception = e;
                return false;
            }
        }

        /// <summary>
        /// Serializes first, then creates or overwrites the file as text; WriteLine adds a line
        /// break after the XML.
        /// </summary>
        public virtual void SaveToFile(string fileName) {
            string xmlString = Serialize();
            FileInfo xmlFile = new FileInfo(fileName);
            using (StreamWriter streamWriter = xmlFile.CreateText()) {
                streamWriter.WriteLine(xmlString);
                streamWriter.Close();
            }
        }

        /// <summary>
        /// Try-form of LoadFromFile with the same out-parameter contract as the matching
        /// Deserialize overload.
        /// </summary>
        public static bool LoadFromFile(string fileName, out TORROLIN obj, out Exception exception) {
            exception = null;
            obj = null;
            try {
                obj = LoadFromFile(fileName);
                return true;
            }
            catch (Exception ex) {
                exception = ex;
                return false;
            }
        }

        public static bool LoadFromFile(string fileName, out TORROLIN obj) {
            Exception exception = null;
            return LoadFromFile(fileName, out obj, out exception);
        }

        /// <summary>
        /// Opens the file read-only, which throws if it does not exist, reads the whole text and
        /// parses it through Deserialize(string).
        /// </summary>
        public static TORROLIN LoadFromFile(string fileName) {
            using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read)) {
                using (StreamReader sr = new StreamReader(file)) {
                    string xmlString = sr.ReadToEnd();
                    sr.Close();
                    file.Close();
                    return Deserialize(xmlString);
                }
            }
        }
    }
}
