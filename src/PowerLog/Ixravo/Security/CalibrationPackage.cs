using Ionic.Zip;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ixravo.Security
{
    /// <summary>
    /// A package of named data entries and a header of named values, written as one password-protected
    /// (AES-256) zip file: each entry under its name, the header as the JSON entry "Header".
    /// </summary>
    public class CalibrationPackage : IDisposable
    {
        private const string HeaderEntry = "Header";

        public IDictionary<string, object> Header { get; } = new Dictionary<string, object>();

        public IDictionary<string, byte[]> Contents { get; } = new Dictionary<string, byte[]>();

        public void Add(byte[] data, string name)
        {
            Contents.Add(name, data);
        }

        public void Write(string path, string password)
        {
            using (var zip = new ZipFile { Password = password, Encryption = EncryptionAlgorithm.WinZipAes256 })
            {
                zip.AddEntry(HeaderEntry, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Header)));
                foreach (var entry in Contents)
                {
                    zip.AddEntry(entry.Key, entry.Value);
                }
                zip.Save(path);
            }
        }

        public void Open(string path, string password)
        {
            Header.Clear();
            Contents.Clear();
            using (var zip = ZipFile.Read(path))
            {
                foreach (var entry in zip)
                {
                    using (var data = new MemoryStream())
                    {
                        entry.ExtractWithPassword(data, password);
                        if (entry.FileName == HeaderEntry)
                        {
                            foreach (var value in JsonConvert.DeserializeObject<Dictionary<string, object>>(Encoding.UTF8.GetString(data.ToArray())))
                            {
                                Header.Add(value);
                            }
                        }
                        else
                        {
                            Contents.Add(entry.FileName, data.ToArray());
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            Contents.Clear();
        }
    }
}
