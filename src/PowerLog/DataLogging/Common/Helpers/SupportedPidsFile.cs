/*
 * Reads and writes a SupportedPids object as indented JSON in ASCII bytes. An optional
 * ICryptoTransform is applied to the whole byte array in one TransformFinalBlock call. Reading
 * needs the transform that undoes the one used when writing. Both methods catch every exception:
 * reading then returns null, and writing returns with nothing to show whether the file was
 * written.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DataLogging.Common.Helpers
{
    public class SupportedPids
    {
        public string DatabaseVersion { get; set; }
        public System.Collections.Generic.IEnumerable<SupportedPid> Pids { get; set; }
    }

    public class SupportedPid
    {
        public ulong Address { get; set; }
        public string Identifier { get; set; }
        public string Module { get; set; }
        public string SetName { get; set; }
        public string PidType { get; set; }
        public bool IsSupported { get; set; }
    }

    public class SupportedPidsSerializer
    {
        public static SupportedPids DeSerializeFromFile(string filePath, ICryptoTransform crypto = null)
        {
            // Stays null if the file cannot be read, transformed or parsed, so callers must handle
            // null rather than an exception.
            SupportedPids supportedPids = null;
            try
            {
                var fileBytes = File.ReadAllBytes(filePath);
                byte[] json;

                // The transform sees the entire file at once, so the file's bytes must form one
                // complete block sequence for it, such as a whole encrypted payload.
                if (crypto != null)
                    json = crypto.TransformFinalBlock(fileBytes, 0, fileBytes.Length);
                else json = fileBytes;

                supportedPids = JsonConvert.DeserializeObject<SupportedPids>(Encoding.ASCII.GetString(json));                            
            }
            catch (Exception)
            {                
            }

            return supportedPids;
        }

        public static void SerializeToFile(string filePath, SupportedPids supportedPids, ICryptoTransform crypto = null)
        {
            try
            {
                string json = JsonConvert.SerializeObject(supportedPids, Formatting.Indented);

                // Encoding.ASCII turns any character outside 7-bit ASCII into '?', so only ASCII
                // text in the data comes back unchanged.
                byte[] bytes = Encoding.ASCII.GetBytes(json);

                byte[] encrypted;
                if (crypto != null)
                    encrypted = crypto.TransformFinalBlock(bytes, 0, bytes.Length);
                else encrypted = bytes;


                // A bare file name such as "pids.json" gives an empty directory, so no folder is
                // created and the file lands in the current working directory.
                string fileDir = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrEmpty(fileDir) && !Directory.Exists(fileDir))
                {
                    Directory.CreateDirectory(fileDir);
                }
                File.WriteAllBytes(filePath, encrypted);
            }
            catch (Exception)
            {

            }
        }
    }
}
