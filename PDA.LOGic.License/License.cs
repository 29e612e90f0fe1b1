using System.IO;
using System.Runtime.Serialization;

namespace PDA.LOGic.License
{
    /// <summary>
    /// The LOGic licence, read from a licence file
    /// </summary>
    public class License
    {
        private const string DefaultFileName = "license.xml";

        private readonly LicenseSerializable data;

        /// <summary>
        /// Reads the licence from fileName or, when it is null, from license.xml in the working folder
        /// </summary>
        public License(string fileName)
        {
            using (FileStream stream = File.OpenRead(fileName ?? DefaultFileName))
            {
                data = (LicenseSerializable)new DataContractSerializer(typeof(LicenseSerializable)).ReadObject(stream);
            }
        }

        /// <summary>
        /// Gives the licence's data contract, which is what the update service takes
        /// </summary>
        public static implicit operator LicenseSerializable(License license)
        {
            return license.data;
        }
    }
}
