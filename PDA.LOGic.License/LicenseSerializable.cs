using System;
using System.Runtime.Serialization;

namespace PDA.LOGic.License
{
    /// <summary>
    /// The licence's data, as license.xml holds it and as the update service receives it
    /// </summary>
    [DataContract]
    public class LicenseSerializable
    {
        [DataMember]
        public string Callsign { get; set; }

        [DataMember]
        public DateTime ExpiresDate { get; set; }
    }
}
