using System;

namespace Torrolin.DynamicWebServiceProxy.Core.Entities
{
    /// <summary>
    /// Torrolin component connection type (Soap, Rest, Wcf)
    /// </summary>
    [Serializable]
    public enum TorrolinComponentConnectionType
    {
        /// <summary>
        /// Member order fixes the underlying values Soap 0, Rest 1, Wcf 2; reordering changes
        /// serialized data.
        /// </summary>
        Soap,
        Rest,
        Wcf,
        LMS
    }
}
