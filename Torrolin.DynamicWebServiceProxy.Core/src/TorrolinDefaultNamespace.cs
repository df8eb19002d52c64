/*
 * Holds a prefix and value as two settable strings, marked serializable.
 */
using System;

namespace Torrolin.DynamicWebServiceProxy.Core.Entities
{
    [Serializable]
    public class TorrolinDefaultNamespace
    {
        public string Prefix { get; set; }
        public string Value { get; set; }
    }
}
