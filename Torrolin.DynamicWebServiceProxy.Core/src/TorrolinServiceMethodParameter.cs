/*
 * Holds one method parameter as three strings (a name, a type name and a value) plus a
 * ValueIsConstant flag. Nothing converts Value to the named Type here, so any parsing is left to
 * whoever reads it.
 */
using System;

namespace Torrolin.DynamicWebServiceProxy.Core.Entities
{
    /// <summary>
    /// Serializable because it is stored inside TorrolinRoute.ParamList.
    /// </summary>
    [Serializable]
    public class TorrolinServiceMethodParameter
    {
        private string _Name;
        private string _Type;
        private string _Value;
        /// <summary>
        /// Defaults to false when the parameter is created without setting it.
        /// </summary>
        private bool _ValueIsConstant;

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public string Type
        {
            get { return _Type; }
            set { _Type = value; }
        }

        public string Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        public bool ValueIsConstant
        {
            get { return _ValueIsConstant; }
            set { _ValueIsConstant = value; }
        }
    }
}
