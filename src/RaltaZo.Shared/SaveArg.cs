using System.Runtime.Serialization;

namespace RaltaZo.Shared
{
    // who saves, and the credentials part of the connection string
    [DataContract]
    public class SaveArg
    {
        /// <summary>
        /// Both strings are data members, so ConnectString crosses the wire with every SaveArg.
        /// </summary>
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string ConnectString { get; set; }
    }
}
