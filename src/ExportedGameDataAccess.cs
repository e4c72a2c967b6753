/*
 * Save serializes an ExportedGameData to a memory buffer, passes the bytes through
 * Utility.Encryption, and writes them to a new .egd file in the given folder; Load reads the whole
 * file, passes it through Utility.Decryption and deserializes the result. Both use the same
 * keyString, so a file saved with one key cannot be loaded with another. Failures come back as
 * false or null rather than exceptions, except those raised while creating the folder.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;

namespace JigsawPuzzle
{
    /// <summary>
    /// Writes and reads saved games as XML serialized to memory and then encrypted with keyString.
    /// </summary>
    static class ExportedGameDataAccess
    {
        const string keyString = "KEY_PLACEHOLDER_24CHARSX";

        internal static bool Save(ExportedGameData exportedGameData, string folder)
        {
            // The name is 17 digits of local time down to milliseconds, an underscore, the process
            // id and .egd; FileMode.Create below replaces any existing file with the same name.
            string filename = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_"
                            + Process.GetCurrentProcess().Id.ToString() + ".egd";

            // This runs outside the try, so an error creating the folder reaches the caller
            // instead of producing false.
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    XmlSerializer xs = new XmlSerializer(typeof(ExportedGameData));
                    xs.Serialize(ms, exportedGameData);

                    // The whole XML document is encrypted at once from the in-memory buffer, so
                    // nothing unencrypted is written to disk.
                    byte[] encryptedData = Utility.Encryption(keyString, ms.ToArray());
                    using (FileStream sw = new FileStream(folder + "\\" + filename, FileMode.Create))
                    {
                        sw.Write(encryptedData, 0, encryptedData.Length);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            } 
        }

        internal static ExportedGameData Load(string fileFullname)
        { 
            try
            {
                ExportedGameData exportedGameData = null;
                using (FileStream sr = new FileStream(fileFullname, FileMode.Open))
                {
                    byte[] encryptedData = new byte[sr.Length];
                    sr.Read(encryptedData, 0, (int)sr.Length);
                    // Only the decrypted bytes are deserialized; any failure in decryption or XML
                    // parsing falls through to the catch.
                    using (MemoryStream ms = new MemoryStream(Utility.Decryption(keyString, encryptedData)))
                    { 
                        XmlSerializer xs = new XmlSerializer(typeof(ExportedGameData));   
                        exportedGameData = (ExportedGameData)xs.Deserialize(ms);
                    }
                }

                return exportedGameData;
            }
            catch (Exception)
            {
                // Missing files, decryption failures and malformed XML all end here; callers must
                // test for null.
                return null;
            }
        }
    }
}
