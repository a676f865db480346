using System;
using System.Runtime.Serialization;

namespace RaltaZo.Shared
{
    // outcome of a DataManager operation, as the client shows it
    [DataContract]
    [KnownType(typeof(SaveResult))]
    public class MethodResult
    {
        /// <summary>
        /// KnownType lets a SaveResult travel where a MethodResult is declared. Without it, the
        /// serializer rejects the derived type.
        /// </summary>
        [DataMember]
        public bool OK { get; set; }
        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// This overload sets Message to an empty string, never null.
        /// </summary>
        public MethodResult(bool ok) : this(ok, "")
        {
        }
        public MethodResult(bool ok, string message)
        {
            OK = ok;
            Message = message;
        }
    }

    // outcome of a save: the record's ID and its modified date
    [DataContract]
    public class SaveResult : MethodResult
    {
        [DataMember]
        public int ID { get; set; }
        [DataMember]
        public DateTime ModifiedDate { get; set; }

        /// <summary>
        /// ID stays 0 and ModifiedDate stays DateTime.MinValue until the caller sets them.
        /// </summary>
        public SaveResult(bool ok) : base(ok)
        {
        }
    }
}
