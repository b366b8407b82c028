using PowerCal.Tunes.Legacy;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NorvoRix.Security
{
    /// <summary>
    /// Reads a file of length-prefixed, byte-encoded records into a version string, an optional
    /// description and a list of overlays.
    /// </summary>
    public class CmrCalFileDecryptor
    {
        private List<CmrTuneDataOverlay> _overlayList;

        public CmrCalFileDecryptor()
        {
            _overlayList = new List<CmrTuneDataOverlay>();            
        }

        public IEnumerable<CmrTuneDataOverlay> TuneDataOverlayList { get { return _overlayList; } }
        public string Version { get; private set; }
        public string Description { get; private set; }

        private void DecryptBytes(byte[] pEncData)
        {
            _DecryptBytes(pEncData);
        }

        /// <summary>
        /// Decodes in place. Each byte's key is index + 1 + total length, so the same bytes decode
        /// differently in buffers of other lengths.
        /// </summary>
        private void _DecryptBytes(byte[] pEncData)
        {
            if (pEncData == null)
            {
                throw new NullReferenceException();
            }

            int dataLen = pEncData.Length;
            int dataIndex = 0;
            while (dataIndex < dataLen)
            {
                pEncData[dataIndex] = (byte)(((pEncData[dataIndex] << 4) & 0xF0) | ((pEncData[dataIndex] >> 4) & 0x0F));

                // With length 4 at index 0 the key is 5. A nibble-swapped byte of 3 is below 6, so
                // it drops to 2, and 2 - 5 then wraps to 0xFD.
                if (pEncData[dataIndex] < 1 + (dataIndex + 1 + dataLen))
                {
                    pEncData[dataIndex]--;
                }

                pEncData[dataIndex] = (byte)(pEncData[dataIndex] - (dataIndex + 1 + dataLen));

                pEncData[dataIndex] = (byte)(((pEncData[dataIndex] << 4) & 0xF0) | ((pEncData[dataIndex] >> 4) & 0x0F));
                dataIndex++;
            }
        }

        public int ReadCalFile(string psFileName)
        {
            return _ReadCalFile(psFileName);
        }

        private int _ReadCalFile(string psFileName)
        {
            // State is reset first, so a rejected read keeps nothing from an earlier file.
            // Overlays added before an exception stay in the list.
            _overlayList.Clear();

            Description = string.Empty;
            Version = string.Empty;

            if (File.Exists(psFileName) == true)
            {
                FileInfo myFileInfo = new FileInfo(psFileName);
                long fileLen = myFileInfo.Length;
                CmrTuneDataOverlay myDataOverlay = null;

                using (BinaryReader reader = new BinaryReader(File.Open(psFileName, FileMode.Open)))
                {
                    try
                    {
                        string sLine = GetLine(reader);
                        // The first record must start with "Ver:" and carry at least one more
                        // character. Otherwise -1 is returned instead of a count.
                        if ((sLine == null) || (sLine.IndexOf("Ver:") != 0) || (sLine.Length < 5))
                        {
                            return (-1);
                        }
                        Version = sLine.Substring(4).TrimEnd(new char[] { '\r', '\n' }).Trim();

                        sLine = GetLine(reader);
                        if (sLine == null)
                        {
                            return _overlayList.Count;
                        }

                        // The description record is optional; any other second record is parsed as
                        // data.
                        if (sLine.IndexOf("Desc:") == 0)
                        {
                            Description = sLine.Substring(5).TrimEnd(new char[] { '\r', '\n' }).Trim();
                        }
                        else
                        {
                            myDataOverlay = ParseRecord(sLine);
                            if (myDataOverlay != null)
                            {
                                _overlayList.Add(myDataOverlay);
                            }
                        }

                        while ((sLine = GetLine(reader)) != null)
                        {
                            // Malformed records are dropped silently, so the count can be lower
                            // than the number of records read.
                            myDataOverlay = ParseRecord(sLine);
                            if (myDataOverlay != null)
                            {
                                _overlayList.Add(myDataOverlay);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }
            else
            {
                throw new FileNotFoundException("Error", psFileName);
            }

            return _overlayList.Count;
        }

        private string GetLine(BinaryReader pReader)
        {
            int iLine = 0;
            byte[] buffer = new byte[4];

            // Null is returned only when no prefix byte remains; a partial 4-byte prefix throws.
            int iRead = pReader.Read(buffer, 0, 4);
            if (iRead == 0)
            {
                return null;
            }
            else if (iRead != 4)
            {
                throw new EndOfStreamException();
            }

            iLine = BitConverter.ToInt32(buffer, 0);
            // Bounds the buffer size taken from the file's own length field.
            if ((iLine <= 0) || (iLine > 5120000))
            {
                throw new ArgumentOutOfRangeException();
            }

            buffer = new byte[iLine];
            if (pReader.Read(buffer, 0, iLine) != iLine)
            {
                throw new IndexOutOfRangeException();
            }

            _DecryptBytes(buffer);

            // ASCII decoding turns bytes above 0x7F into '?'.
            return Encoding.ASCII.GetString(buffer);
        }

        private CmrTuneDataOverlay ParseRecord(string psRecord)
        {
            // Record layout is name, x size, y size, then exactly x*y values.
            string[] fields = psRecord.TrimEnd(new char[] { '\r', '\n' }).Split(new char[] { ',' });

            if (fields.Length < 4)
            {
                return null;
            }

            int xAxis = -1;
            int yAxis = -1;

            if (int.TryParse(fields[1], out xAxis) == false)
            {
                return null;
            }
            if (int.TryParse(fields[2], out yAxis) == false)
            {
                return null;
            }

            if ((fields.Length - 3) != (xAxis * yAxis))
            {
                return null;
            }
            
            CmrTuneDataOverlay newOverLay = new CmrTuneDataOverlay(fields[0], xAxis, yAxis);

            double dValue;
            int index = 0;
            int iXpos = 0;
            int iYpos = 0;
            index = xAxis * yAxis + 3;
            for (int i = 3; i < index; ++i)
            {
                if (double.TryParse(fields[i], out dValue) == false)
                {
                    return null;
                }

                newOverLay.Values[iXpos, iYpos] = dValue;

                // Y varies fastest: with x=2 and y=3, values 0..5 go to [0,0], [0,1], [0,2],
                // [1,0], [1,1], [1,2].
                if (++iYpos == yAxis)
                {
                    iYpos = 0;
                    ++iXpos;
                }
            }

            return newOverLay;
        }
    }
}
