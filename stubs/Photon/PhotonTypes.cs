// Stand-in for the Photon client library's basic types: Hashtable, status codes, operation responses and events.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>Dictionary of object to object; a missing key reads as null.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get => key != null && TryGetValue(key, out object value) ? value : null;
            set => base[key] = value;
        }
    }

    public enum StatusCode
    {
        Connect = 1024,
        Disconnect = 1025
    }

    public class OperationResponse
    {
        public byte OperationCode;
        /// <summary>0 on success.</summary>
        public short ReturnCode;
        public string DebugMessage;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();
    }

    public class EventData
    {
        public byte Code;
        /// <summary>A raised event's content is under 245 and its sender under 254.</summary>
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();
    }
}
