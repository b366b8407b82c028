/*
 * Stores a Tune as one binary blob. It starts with a 4-byte big-endian length and an ASCII JSON
 * TuneHeader. Two segments follow, each a 4-byte big-endian length plus the bytes
 * JsonCalibration.Write() produces, first the tune calibration and then the fixed calibration.
 * Building from a Tune, or calling Load(Tune), fills the header and both JsonCalibration wrappers,
 * which Write then serializes. ReadAsync reads back in the same order and assembles a new Tune
 * from the two calibrations and the header's name, description and notes.
 */
using Calibrations;
using Newtonsoft.Json;
using PowerCal.Tunes.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace PowerCal.Tunes
{
    public class JsonTuneFile : IJsonTuneFile
    {
        /// <summary>
        /// Notes are copied into a new list, so later edits to the tune's list do not change the
        /// header.
        /// </summary>
        public JsonTuneFile(Tune pTune)
        {
            Tune = pTune;
            Header = new TuneHeader
            {
                Name = pTune?.Name,
                Description = pTune?.Description,
                ModuleType = pTune.ModuleType,
                Notes = pTune.Notes is null ? null : new List<string>(pTune.Notes)
            };
            TuneCalibration = new JsonCalibration(pTune?.Calibration);
            FixedCalibration = new JsonCalibration(pTune?.FixedCalibration);
        }

        public JsonTuneFile()
        {
            Tune = null;
            Header = null;
            TuneCalibration = null;
            FixedCalibration = null;
        }

        public Tune Tune { get; private set; }
        public IJsonCalibration TuneCalibration { get; private set; }
        public IJsonCalibration FixedCalibration { get; private set; }
        public TuneHeader Header { get; private set; }

        /// <summary>
        /// Does the same as the constructor, but rejects a null tune up front.
        /// </summary>
        public void Load(Tune pTune)
        {
            if (pTune is null)
            {
                throw new ArgumentNullException();
            }

            Tune = pTune;
            Header = new TuneHeader
            {
                Name = pTune.Name,
                Description = pTune.Description,
                ModuleType = pTune.ModuleType,
                Notes = pTune.Notes is null ? null : new List<string>(pTune.Notes)
            };
            TuneCalibration = new JsonCalibration(pTune.Calibration);
            FixedCalibration = new JsonCalibration(pTune.FixedCalibration);
        }

        public async Task LoadAsync(Stream pStream)
        {
            await ReadAsync(pStream);
        }

        public async Task LoadAsync(byte[] pData)
        {
            await ReadAsync(pData);
        }

        /// <summary>
        /// Returns null when nothing was written, which is the case when Tune is null.
        /// </summary>
        public byte[] Write()
        {
            byte[] lBytes = null;
            using (MemoryStream ms = new MemoryStream())
            {
                if (Write(ms) > 0)
                {
                    ms.Flush();
                    lBytes = ms.ToArray();
                }
            }
            return lBytes;
        }

        public async Task<byte[]> WriteAsync()
        {
            byte[] lBytes = null;
            using (MemoryStream ms = new MemoryStream())
            {
                if (await WriteAsync(ms) > 0)
                {
                    ms.Flush();
                    lBytes = ms.ToArray();
                }
            }
            return lBytes;
        }

        /// <summary>
        /// Runs the synchronous Write on a thread-pool thread.
        /// </summary>
        public Task<int> WriteAsync(Stream pStream)
        {
            return Task.Run(() =>
            {
                return Write(pStream);
            });
        }

        /// <summary>
        /// Writes the header and then both segments, or writes nothing and returns 0 when Tune is
        /// null. The count covers the two segments and their prefixes but not the header. Example:
        /// a 1000-byte tune segment and a 200-byte fixed segment give 1000 + 4 + 200 + 4 = 1208.
        /// </summary>
        public int Write(Stream pStream)
        {
            if (Tune is null)
            {
                return 0;
            }

            // Both wrappers need a calibration, because a JsonCalibration without one returns null
            // here.
            byte[] lTuneData = TuneCalibration.Write();
            byte[] lFixedData = FixedCalibration.Write();
            int liWriteCount = (lTuneData.Length) + 4 + (lFixedData.Length + 4);
            WriteHeader(pStream);
            byte[] lSegmentLength = null;
            // Writes a big-endian length prefix, the same convention the headers use.
            lSegmentLength = BitConverter.GetBytes(lTuneData.Length);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(lSegmentLength);
            }
            pStream.Write(lSegmentLength, 0, lSegmentLength.Length);
            pStream.Write(lTuneData, 0, lTuneData.Length);

            lSegmentLength = BitConverter.GetBytes(lFixedData.Length);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(lSegmentLength);
            }
            pStream.Write(lSegmentLength, 0, lSegmentLength.Length);
            pStream.Write(lFixedData, 0, lFixedData.Length);

            return liWriteCount;
        }

        public async Task ReadAsync(byte[] pDataBytes)
        {
            using (MemoryStream ms = new MemoryStream(pDataBytes))
            {
                await ReadAsync(ms);
            }
        }

        /// <summary>
        /// The order is header, then tune segment, then fixed segment. Each segment goes into its
        /// own memory stream because JsonCalibration's load closes the stream it decompresses from,
        /// and pStream has to stay open for the next segment.
        /// </summary>
        public async Task ReadAsync(Stream pStream)
        {
            ReadHeader(pStream);
            byte[] lData = await ReadJsonCalBytesAsync(pStream);

            TuneCalibration = new JsonCalibration();
            FixedCalibration = new JsonCalibration();

            using (MemoryStream ms = new MemoryStream(lData))
            {
                await TuneCalibration.LoadAsync(ms);
            }

            lData = await ReadJsonCalBytesAsync(pStream);
            using (MemoryStream ms = new MemoryStream(lData))
            {
                await FixedCalibration.LoadAsync(ms);
            }

            // If the header could not be read, Header is null and the new tune gets no name,
            // description or notes.
            Tune = new Tune
            {
                Calibration = TuneCalibration.Calibration,
                FixedCalibration = FixedCalibration.Calibration,
                Name = Header?.Name,
                Description = Header?.Description
            };
            if (Header?.Notes is not null)
            {
                // Copied so that the Tune and the Header do not share one list.
                Tune.Notes = new List<string>(Header.Notes);
            }
        }

        /// <summary>
        /// Reads one length-prefixed segment. If the stream ends early, the loop stops and the
        /// unread tail of the buffer stays zero.
        /// </summary>
        private async Task<byte[]> ReadJsonCalBytesAsync(Stream pStream)
        {
            byte[] lDataLength = new byte[4];
            pStream.Read(lDataLength, 0, 4);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(lDataLength);
            }
            int liDataLength = BitConverter.ToInt32(lDataLength, 0);

            int liBytesRead = 0;
            byte[] lData = new byte[liDataLength];
            while (liDataLength > liBytesRead)
            {
                int lBytesRead = liBytesRead;
                int lBytes = await pStream.ReadAsync(lData, liBytesRead, liDataLength - liBytesRead);
                if (lBytes == 0)
                {
                    break;
                }
                liBytesRead = lBytesRead + lBytes;
            }

            return lData;
        }

        /// <summary>
        /// Uses the same framing as JsonCalibration's header: a big-endian 4-byte length, then
        /// ASCII JSON with non-ASCII characters escaped so the ASCII encoding loses nothing.
        /// </summary>
        private int WriteHeader(Stream pStream)
        {
            string lsHeaderString = JsonConvert.SerializeObject(Header, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });
            byte[] lHeaderData = Encoding.ASCII.GetBytes(lsHeaderString);
            byte[] lByteLength = BitConverter.GetBytes(lHeaderData.Length);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(lByteLength);
            }
            pStream.Write(lByteLength, 0, lByteLength.Length);
            pStream.Write(lHeaderData, 0, lHeaderData.Length);

            return lByteLength.Length + lHeaderData.Length;
        }

        /// <summary>
        /// Any failure sets Header to null instead of throwing. On success the stream is left at
        /// the first segment's length prefix.
        /// </summary>
        public void ReadHeader(Stream pStream)
        {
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
                pStream.ReadAtLeast(lDataLength, liLengthOfHeader, throwOnEndOfStream: false);
                string lsHeader = Encoding.ASCII.GetString(lDataLength);
                Header = JsonConvert.DeserializeObject<TuneHeader>(lsHeader);
            }
            catch (Exception ex)
            {
                Header = null;
            }
        }

        /// <summary>
        /// Runs ReadHeader on a thread-pool thread.
        /// </summary>
        public Task ReadHeaderAsync(Stream pStream)
        {
            return Task.Run(() =>
            {
                ReadHeader(pStream);
            });
        }
    }
}
