/*
 * Persists window placement and image and music settings. Save serializes SavedGameStatus to XML,
 * passes it through Utility.Encryption and writes it to JigsawPuzzle.cfg in the given folder. Load
 * reverses those steps with Utility.Decryption. Failures inside the try blocks are reported by
 * return value.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace JigsawPuzzle
{
    /// <summary>
    /// Every field is serialized as an XML attribute; a field missing from a loaded file keeps its
    /// initializer, so config_bgmVolume stays at 100.
    /// </summary>
    public class SavedGameStatus
    {
        [XmlAttribute]
        public double window_left;

        [XmlAttribute]
        public double window_top;

        [XmlAttribute]
        public double window_width;

        [XmlAttribute]
        public double window_height;

        [XmlAttribute]
        public int window_state;

        [XmlAttribute]
        public string config_imagefolder;

        [XmlAttribute]
        public string config_bgmFile;

        [XmlAttribute]
        public string config_bgmFolder;

        [XmlAttribute]
        public int config_bgmVolume = 100;
    }
    
    static class SavedGameStatusAccess
    {
        /// <summary>
        /// Save and Load must use the same keyString, or saved files can't be read back.
        /// </summary>
        const string keyString = "PLACEHOLDER_KEY_24_CHARS";
        const string filename = "JigsawPuzzle.cfg";

        internal static bool Save(SavedGameStatus savedGameStatus, string folder)
        {
            // Folder creation sits outside the try, so a failure here throws instead of returning
            // false.
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            try
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(SavedGameStatus));
                    serializer.Serialize(memoryStream, savedGameStatus);

                    byte[] encryptedData = Utility.Encryption(keyString, memoryStream.ToArray());

                    // FileMode.Create replaces any earlier file; the path is joined with a
                    // backslash.
                    using (FileStream stream = new FileStream(folder + @"\" + filename, FileMode.Create))
                    {
                        stream.Write(encryptedData, 0, encryptedData.Length);
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null on any failure, including a missing file, data that cannot be decrypted, or
        /// XML that does not read as a SavedGameStatus, so callers get null rather than an
        /// exception.
        /// </summary>
        internal static SavedGameStatus Load(string folder)
        {
            try
            {
                SavedGameStatus savedGameStatus = null;

                using (FileStream stream = new FileStream(folder + @"\" + filename, FileMode.Open))
                {
                    byte[] encryptedData = new byte[stream.Length];
                    stream.Read(encryptedData, 0, (int)stream.Length);

                    using (MemoryStream memoryStream = new MemoryStream(Utility.Decryption(keyString, encryptedData)))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(SavedGameStatus));
                        savedGameStatus = serializer.Deserialize(memoryStream) as SavedGameStatus;
                    }
                }

                return savedGameStatus;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
