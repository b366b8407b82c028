/*
 * Reads and writes a Calibration in a tune-file layout: a 4-byte big-endian length, an ASCII JSON
 * CalHeader of that length, then the raw-deflate-compressed UTF-8 JSON of the whole calibration.
 * The static Write overloads produce this layout. The static Read and the instance Load path
 * consume it, and both end in _ReadFromInternalJsonString, which rebuilds units and map
 * normalizers after deserializing. GetDefaultSettings gives the same serializer settings to every
 * write, read and ToJson call, including a binder that rejects type names outside an allowed set.
 * An instance holds one Calibration and its header, and the async methods run their synchronous
 * counterparts.
 */
using Calibrations;
using Calibrations.CalibrationItems;
using Calibrations.CalibrationItems.Units;
using Calibrations.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using PowerCal.Tunes.Interfaces;
using PowerCal.Tunes.Properties;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using UnitConversion.Conversion;
using UnitConversion.DataInteraction;
using UnitConversion.Interfaces;

namespace PowerCal.Tunes
{
    public class JsonCalibration : IJsonCalibration
    {
        /// <summary>
        /// Header fields for Calibration. The constructors set them from the calibration itself,
        /// while _Read sets them from the header stored in the stream.
        /// </summary>
        private CalHeader _tuneHeader;

        /// <summary>
        /// Wraps an existing calibration. The header is derived from its Id, template name,
        /// template version and module type rather than read from any file.
        /// </summary>
        public JsonCalibration(Calibration pCalibration)
        {
            Calibration = pCalibration;
            _tuneHeader = ReadHeader(pCalibration);
        }

        /// <summary>
        /// Loads through the static Read, which checks and then discards the stream's header, so
        /// the header here is rebuilt from the loaded calibration.
        /// </summary>
        public JsonCalibration(Stream pStream)
        {
            Calibration = Read(pStream);
            _tuneHeader = ReadHeader(Calibration);
        }

        /// <summary>
        /// Leaves the instance empty. Until Load sets a calibration, Write() returns null and
        /// Write(string) creates no file and returns 0.
        /// </summary>
        public JsonCalibration()
        {
            Header = null;
            Calibration = null;
        }

        public Calibration Calibration { get; private set; }
        public CalHeader Header
        {
            get { return _tuneHeader; }
            private set { _tuneHeader = value; }
        }

        /// <summary>
        /// Replaces Calibration and Header from the stream. Errors while reading arrive as the
        /// FileLoadException thrown by _Read.
        /// </summary>
        public bool Load(Stream pStream)
        {
            Calibration = _Read(pStream);
            return (Calibration != null);
        }

        /// <summary>
        /// The file is open only while the load runs, and it is closed even if Load throws.
        /// </summary>
        public bool Load(string psFileName)
        {
            using (Stream stream = File.OpenRead(psFileName))
            {
                return Load(stream);
            }
        }

        /// <summary>
        /// Follows the same steps as the static Read, except that the parsed header is kept in
        /// Header. The header has to be read first because the compressed data starts right after
        /// it; only the stream position links the two steps.
        /// </summary>
        private Calibration _Read(Stream pStream)
        {
            Calibration lCalibration = null;

            try
            {
                byte[] lData = null;
                int liDataLength = 0;
                using (MemoryStream ms = new MemoryStream())
                {
                    // Consumes the length prefix and the header bytes, leaving pStream at the
                    // start of the compressed body.
                    Header = ReadHeader(pStream);
                    if (Header is null)
                    {
                        throw new FileLoadException(Resources.INVALID_TUNE_FILE);
                    }

                    // Uses raw deflate, with no zlib or gzip wrapper, to match what Write
                    // produces. Disposing the deflate stream also closes pStream.
                    using (DeflateStream deflateStream = new DeflateStream(pStream, CompressionMode.Decompress))
                    {
                        deflateStream.CopyTo(ms);
                    }

                    ms.Flush();
                    ms.Position = 0;
                    // The cast means the decompressed JSON has to fit in a single int-indexed
                    // array.
                    liDataLength = (int)ms.Length;
                    lData = new byte[liDataLength];
                    int n = 0;
                    // Read can return fewer bytes than requested, so the loop keeps reading until
                    // the whole buffer is filled.
                    while (n < liDataLength)
                    {
                        n += ms.Read(lData, n, liDataLength - n);
                    }
                }

                string lInternalJsonString = Encoding.UTF8.GetString(lData, 0, liDataLength);
                // Zeroes the decompressed bytes once they have been decoded into the string.
                Array.Clear(lData, 0, liDataLength);
                lCalibration = _ReadFromInternalJsonString(lInternalJsonString);
            }
            catch (Exception ex)
            {
                // Any failure, whether a missing header, bad deflate data or a JSON error, is
                // rethrown as FileLoadException with the cause kept as the inner exception.
                throw new FileLoadException(Resources.INVALID_TUNE_FILE, ex);
            }

            return lCalibration;
        }

        /// <summary>
        /// Writes the held calibration to a file. With no calibration, nothing is created and 0 is
        /// returned.
        /// </summary>
        public long Write(string psPath)
        {
            return Write(psPath, Calibration);
        }

        public byte[] Write()
        {
            if (Calibration is null)
            {
                return null;
            }

            return Write(Calibration);
        }

        /// <summary>
        /// Creates or truncates psPath, writes the header and then the compressed JSON, and returns
        /// the final file length in bytes. A null calibration returns 0 without touching the file.
        /// </summary>
        public static long Write(string psPath, Calibration pCalibration)
        {
            if (pCalibration is null)
            {
                return 0;
            }

            long llFileSize = 0;

            var lSettings = GetDefaultSettings();
            var lJsonSerializer = JsonSerializer.Create(lSettings);
            using (MemoryStream internalJsonMemoryStream = new MemoryStream())
            using (StreamWriter jsonStreamWriter = new StreamWriter(internalJsonMemoryStream))
            using (JsonWriter jsonWriter = new JsonTextWriter(jsonStreamWriter))
            using (Stream fileStream = File.Open(psPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // The JSON is serialized into memory first, while the header goes straight into
                // the file, so the file gets its header bytes before any compressed data.
                lJsonSerializer.Serialize(jsonWriter, pCalibration);
                WriteHeader(pCalibration, fileStream);
                // Pushes the bytes still buffered in JsonTextWriter and StreamWriter into the
                // memory stream. Without this, the copy below would miss the tail of the JSON.
                jsonWriter.Flush();
                // Rewinds so that CopyTo reads the JSON from its start.
                internalJsonMemoryStream.Position = 0;
                // leaveOpen is true so the file stream is still usable after the deflate stream is
                // disposed. Disposing it writes the final compressed block, which is why Length is
                // read only after this block ends.
                using (DeflateStream deflateStream = new DeflateStream(fileStream, CompressionLevel.Optimal, true))
                {
                    internalJsonMemoryStream.CopyTo(deflateStream);
                }
                llFileSize = fileStream.Length;
            }

            return llFileSize;
        }

        /// <summary>
        /// Produces the same layout as the file overload, returned as a byte array. A null
        /// calibration gives null.
        /// </summary>
        public static byte[] Write(Calibration pCalibration)
        {
            if (pCalibration is null)
            {
                return null;
            }

            byte[] lData = null;

            var lSettings = GetDefaultSettings();
            var lJsonSerializer = JsonSerializer.Create(lSettings);
            using (MemoryStream internalJsonMemoryStream = new MemoryStream())
            using (StreamWriter jsonStreamWriter = new StreamWriter(internalJsonMemoryStream))
            using (JsonWriter jsonWriter = new JsonTextWriter(jsonStreamWriter))
            using (MemoryStream outputMemoryStream = new MemoryStream())
            {
                lJsonSerializer.Serialize(jsonWriter, pCalibration);
                WriteHeader(pCalibration, outputMemoryStream);
                jsonWriter.Flush();
                internalJsonMemoryStream.Position = 0;
                // Here the deflate stream closes outputMemoryStream on dispose. ToArray still
                // works below because MemoryStream.ToArray can be called on a closed stream.
                using (DeflateStream deflateStream = new DeflateStream(outputMemoryStream, CompressionLevel.Optimal))
                {
                    internalJsonMemoryStream.CopyTo(deflateStream);
                }
                lData = outputMemoryStream.ToArray();
            }

            return lData;
        }

        /// <summary>
        /// Builds new settings on every call. The single CalItemReferenceResolver is handed out for
        /// every resolver request within one serialize or deserialize, so the $id and $ref values
        /// written for shared objects match up. A new resolver per call keeps ids from one run out
        /// of the next.
        /// </summary>
        private static JsonSerializerSettings GetDefaultSettings()
        {
            CalItemReferenceResolver lResolver = new CalItemReferenceResolver();

            // Null properties are omitted, and shared objects become $id/$ref pairs. With Auto, a
            // $type name is written only where the runtime type differs from the declared type,
            // and on read those names go through the binder.
            var lSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.None,
                NullValueHandling = NullValueHandling.Ignore,
                TypeNameHandling = TypeNameHandling.Auto,
                SerializationBinder = new CalibrationSerializationBinder(),
                ContractResolver = new CalibrationContractResolver(),
                ReferenceResolverProvider = () => lResolver,
                PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            };

            return lSettings;
        }

        /// <summary>
        /// Limits which types a $type name in calibration JSON can resolve to. Json.NET's default
        /// binder resolves each name and IsAllowed then checks it, while writing keeps the default
        /// naming unchanged.
        /// </summary>
        internal sealed class CalibrationSerializationBinder : ISerializationBinder
        {
            private readonly DefaultSerializationBinder _defaultBinder = new DefaultSerializationBinder();

            public Type BindToType(string assemblyName, string typeName)
            {
                Type lType = _defaultBinder.BindToType(assemblyName, typeName);
                // Aborts the whole deserialization. The read paths then wrap this exception in
                // FileLoadException.
                if (!IsAllowed(lType))
                {
                    throw new JsonSerializationException("Type not allowed in tune file: " + typeName);
                }
                return lType;
            }

            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                _defaultBinder.BindToName(serializedType, out assemblyName, out typeName);
            }

            /// <summary>
            /// Checks recursively. Arrays are judged by their element type. Generic types must come
            /// from System.Collections.Generic or the Calibration assembly, and every type argument
            /// must pass. Other types pass if primitive, enum, string, from the Calibration
            /// assembly, or derived from Exception. Example: List&lt;int[]&gt; passes, because
            /// int[] reduces to int, which is primitive. Dictionary&lt;string, object&gt; fails,
            /// because object matches none of these rules.
            /// </summary>
            internal static bool IsAllowed(Type pType)
            {
                if (pType is null)
                {
                    return false;
                }
                if (pType.IsArray)
                {
                    return IsAllowed(pType.GetElementType());
                }
                if (pType.IsGenericType)
                {
                    return (pType.Namespace == "System.Collections.Generic" || pType.Assembly == typeof(Calibration).Assembly)
                        && pType.GetGenericArguments().All(IsAllowed);
                }
                // load errors keep the exception that caused them
                return pType.IsPrimitive || pType.IsEnum || pType == typeof(string) || pType.Assembly == typeof(Calibration).Assembly
                    || typeof(Exception).IsAssignableFrom(pType);
            }
        }

        private static long WriteHeader(Calibration pCalibration, Stream pStream)
        {
            string lsHeaderString = JsonConvert.SerializeObject(
                new CalHeader
                {
                    OemCalId = pCalibration.Id,
                    TemplateName = pCalibration.TemplateName,
                    TemplateRevision = pCalibration.TemplateVersion,
                    ModuleType = pCalibration.ModuleType
                }, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });
            byte[] lHeaderData = Encoding.ASCII.GetBytes(lsHeaderString);
            byte[] lByteLength = BitConverter.GetBytes(lHeaderData.Length);
            // BitConverter uses the machine's byte order. Reversing on little-endian hosts makes
            // the prefix big-endian on every platform.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(lByteLength);
            }
            pStream.Write(lByteLength, 0, lByteLength.Length);
            pStream.Write(lHeaderData, 0, lHeaderData.Length);

            return lByteLength.Length + lHeaderData.Length;
        }

        /// <summary>
        /// Reads the 4-byte big-endian length and that many ASCII bytes, then parses them as
        /// CalHeader. It returns null on any failure, including a negative or nonsensical length,
        /// so callers test for null instead of catching. On success the stream is left just after
        /// the header.
        /// </summary>
        public static CalHeader ReadHeader(Stream pStream)
        {
            CalHeader lHeaderObject = null;

            try
            {
                byte[] lDataLength = new byte[4];
                pStream.Read(lDataLength, 0, lDataLength.Length);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(lDataLength);
                }
                int liLengthOfHeader = BitConverter.ToInt32(lDataLength, 0);
                lDataLength = new byte[liLengthOfHeader];
                // With throwOnEndOfStream false, a short stream leaves the rest of the
                // zero-initialised buffer as it is, and the JSON parse decides the outcome.
                pStream.ReadAtLeast(lDataLength, liLengthOfHeader, throwOnEndOfStream: false);
                string lsHeader = Encoding.ASCII.GetString(lDataLength);
                lHeaderObject = JsonConvert.DeserializeObject<CalHeader>(lsHeader);
            }
            catch (Exception ex)
            {
            }

            return lHeaderObject;
        }

        /// <summary>
        /// Opens the file only to parse its header; the compressed body is never read.
        /// </summary>
        public static CalHeader ReadHeader(string psFileName)
        {
            CalHeader lHeaderObject = null;

            using (Stream fileStream = File.OpenRead(psFileName))
            {
                lHeaderObject = ReadHeader(fileStream);
            }

            return lHeaderObject;

        }

        /// <summary>
        /// Uses the same field mapping as WriteHeader, so the result matches the header Write would
        /// put in a file for this calibration.
        /// </summary>
        public static CalHeader ReadHeader(Calibration pCalibration)
        {
            CalHeader lHeaderObject = new CalHeader
            {
                OemCalId = pCalibration.Id,
                TemplateName = pCalibration.TemplateName,
                TemplateRevision = pCalibration.TemplateVersion,
                ModuleType = pCalibration.ModuleType
            };

            return lHeaderObject;
        }

        /// <summary>
        /// Validates and skips the header, inflates the rest of the stream into memory, decodes it
        /// as UTF-8 and deserializes it with the shared settings.
        /// </summary>
        public static Calibration Read(Stream pStream)
        {
            Calibration lCalibration = null;

            try
            {
                byte[] lData = null;
                int liDataLength = 0;
                using (MemoryStream ms = new MemoryStream())
                {
                    if (ReadHeader(pStream) is null)
                    {
                        throw new FileLoadException(Resources.INVALID_TUNE_FILE);
                    }

                    using (DeflateStream deflateStream = new DeflateStream(pStream, CompressionMode.Decompress))
                    {
                        deflateStream.CopyTo(ms);
                    }

                    ms.Position = 0;
                    liDataLength = (int)ms.Length;
                    lData = new byte[liDataLength];
                    int n = 0;
                    while (n < liDataLength)
                    {
                        n += ms.Read(lData, n, liDataLength - n);
                    }
                }

                string lInternalJsonString = Encoding.UTF8.GetString(lData, 0, liDataLength);
                Array.Clear(lData, 0, liDataLength);
                lCalibration = _ReadFromInternalJsonString(lInternalJsonString);
            }
            catch (Exception ex)
            {
                throw new FileLoadException(Resources.INVALID_TUNE_FILE, ex);
            }

            return lCalibration;
        }

        /// <summary>
        /// Deserializes with the same settings used for writing, then rebuilds runtime state. Each
        /// item's Units is created from its PhysicalUnits text using one shared UnitConversionCore,
        /// and blank text gives null. A Function's key and value columns get the same treatment.
        /// </summary>
        private static Calibration _ReadFromInternalJsonString(string psJson)
        {
            Calibration lCalibration = null;
            var lSettings = GetDefaultSettings();
            lCalibration = JsonConvert.DeserializeObject<Calibration>(psJson, lSettings);
            UnitConversionCore lUCC = new UnitConversionCore(new CachedUnitConversionDataContext());
            foreach (var it in lCalibration.CalibrationItems)
            {
                it.Units = (String.IsNullOrWhiteSpace(it.PhysicalUnits) ? null : new CalibrationUnit(lUCC, it.PhysicalUnits));
                if (it is Function)
                {
                    Function f = it as Function;
                    // The key column is optional here, while the value column is expected to
                    // exist.
                    if (f.KeyColumn != null)
                    {
                        f.KeyColumn.Units = (String.IsNullOrWhiteSpace(f.KeyColumn.PhysicalUnits) ? null : new CalibrationUnit(lUCC, f.KeyColumn.PhysicalUnits));
                    }
                    f.ValueColumn.Units = (String.IsNullOrWhiteSpace(f.ValueColumn.PhysicalUnits) ? null : new CalibrationUnit(lUCC, f.ValueColumn.PhysicalUnits));
                }
            }

            // Runs after every item's units are set. Each modifiable normalizer is assigned null
            // and then the same Function again, so the Map setter sees a real change. Normalizers
            // that are null, or whose CanBeModified is false, are left untouched.
            foreach (Map map in lCalibration.CalibrationItems.Where(m => m is Map))
            {
                Function col = map.ColumnNormalizer;
                Function row = map.RowNormalizer;
                if (map.RowNormalizer?.CanBeModified() ?? false)
                {
                    map.RowNormalizer = null;
                    map.RowNormalizer = row;
                }
                if (map.ColumnNormalizer?.CanBeModified() ?? false)
                {
                    map.ColumnNormalizer = null;
                    map.ColumnNormalizer = col;
                }
            }

            return lCalibration;
        }

        public static Calibration Read(string psPath)
        {
            Calibration lCalibration = null;

            using (Stream fileStream = File.OpenRead(psPath))
            {
                lCalibration = Read(fileStream);
            }

            return lCalibration;
        }

        /// <summary>
        /// Produces uncompressed JSON with the file settings and no header.
        /// </summary>
        public static string ToJson(Calibration pCalibration)
        {
            var settings = GetDefaultSettings();
            return JsonConvert.SerializeObject(pCalibration, settings);
        }

        /// <summary>
        /// Read runs synchronously on the caller's thread. Because the method is async, a
        /// FileLoadException it throws ends up in the returned task rather than being thrown
        /// directly.
        /// </summary>
        public static async Task<Calibration> ReadAsync(string psPath)
        {
            return await Task.FromResult(Read(psPath));
        }

        public static async Task<Calibration> ReadAsync(Stream pStream)
        {
            return await Task.FromResult(Read(pStream));
        }

        public static async Task<long> WriteAsync(string psPath, Calibration pCalibration)
        {
            return await Task.FromResult(Write(psPath, pCalibration));
        }

        public static async Task<byte[]> WriteAsync(Calibration pCalibration)
        {
            return await Task.FromResult(Write(pCalibration));
        }

        public static async Task<string> ToJsonAsync(Calibration pCalibration)
        {
            return await Task.FromResult(ToJson(pCalibration));
        }

        public async Task<bool> LoadAsync(Stream pStream)
        {
            return await Task.FromResult(Load(pStream));
        }

        public async Task<bool> LoadAsync(string psFileName)
        {
            return await Task.FromResult(Load(psFileName));
        }

        public async Task<long> WriteAsync(string psPath)
        {
            return await Task.FromResult(this.Write(psPath));
        }

        public async Task<byte[]> WriteAsync()
        {
            return await Task.FromResult(this.Write());
        }
    }
}
