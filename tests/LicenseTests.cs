/*
 * Checks that License given a null file name reads license.xml from the current working folder. It
 * writes one with DataContractSerializer into a fresh temporary folder and makes that folder the
 * working folder.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using PDA.LOGic.License;
using Xunit;

namespace UpdateTools.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void LicenseWithoutAFileNameReadsLicenseXmlInTheWorkingFolder()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string previousFolder = Environment.CurrentDirectory;
            var written = new LicenseSerializable { Callsign = "G4ABC", ExpiresDate = new DateTime(2027, 3, 31) };
            using (FileStream stream = File.Create(Path.Combine(folder, "license.xml")))
            {
                new DataContractSerializer(typeof(LicenseSerializable)).WriteObject(stream, written);
            }
            try
            {
                // The switch happens inside try, so the finally restores the previous working
                // folder even when an assertion fails, and does so before the folder is deleted.
                Environment.CurrentDirectory = folder;
                // The implicit conversion to LicenseSerializable hands back the data that the
                // constructor read from the file.
                LicenseSerializable read = new License(null);

                Assert.Equal("G4ABC", read.Callsign);
                Assert.Equal(written.ExpiresDate, read.ExpiresDate);
            }
            finally
            {
                Environment.CurrentDirectory = previousFolder;
                Directory.Delete(folder, true);
            }
        }
    }
}
