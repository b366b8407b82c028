using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Common;
using Devices.Common.Protocol.Command;
using Devices.Communication.Lorsatix.Interfaces;
using Devices.Communication.Lorsatix.Internal;
using Devices.Communication.Lorsatix.Protocol.Message;
using Devices.Communication.PC.Interfaces;
using DevicesComm.Lorsatix;

namespace Devices.Communication.Lorsatix.Protocol.Command
{
   public class LorsatixXmlRpcCommand : ProtocolCommand, IDisposable
   {
      public const int COMPRESSED_SIZE_THRESHOLD = 128;

      /// <summary>
      /// Figure out how large our buffer needs to be and return it to the caller.
      /// </summary>	
      public override int PacketSize
      {
         get 
         { 
            int overhead = 2 +                    // 2
                           32 +                   // 32
                           sizeof(int) +          // 4
                           ReadyData.Length +
                           sizeof(int) +          // 4
                           SEQUENCE_SIZE;         // default 8192

            return overhead; 
         }
      }

      public uint SequenceId { get; protected set; }
      public bool HaltFlag { get; set; }
      public bool ExpectsFeedback { get; set; }


      private bool IsReadyDataCompressed;

      public BinaryReader Command { get; private set; }
      protected Stream CommandStream
      {
         get { return Command.BaseStream; }
      }

      public virtual bool   IsComplete      { get { return CommandStream.Length == 0 ? SequenceId != 0 : RemainingLength == 0; } }
      public virtual int    RemainingLength { get { return (int)(CommandStream.Length - CommandStream.Position); } }

      protected byte[] _ReadyData;

      protected virtual byte[] ReadyData
      {
         get
         {
            if ( _ReadyData == null )
            {
               IsReadyDataCompressed = false;
               if ( RemainingLength == 0 && !StreamId.HasValue )
               {
                  _ReadyData = new byte[0];
               }
               else
               {
                  // Read the first n bytes;
                  int copyLength = Math.Min(SEQUENCE_SIZE, RemainingLength);
                  byte[] data = new byte[copyLength + sizeof(int) + sizeof(int)];
                  BinaryHelper.WriteBigEndianUInt(data, 0, StreamId.GetValueOrDefault());
                  BinaryHelper.WriteBigEndianUInt(data, 4, SequenceId);

                  PreviousCommandStart = this.Command.BaseStream.Position;
                  int nCopied = this.Command.Read(data, 8, copyLength);
                  if ( nCopied < copyLength )
                  {
                     byte[] newArray = new byte[nCopied + 8];
                     Buffer.BlockCopy(data, 0, newArray, 0, nCopied + 8);
                     data = newArray;
                     copyLength = nCopied;
                  }

                  if ( data.Length > COMPRESSED_SIZE_THRESHOLD )
                  {
                     var compressedData = new byte[data.Length];
                     int compLength = new Lzf.LZF().Compress(data, data.Length, compressedData, compressedData.Length);
                     if ( compLength > 0 )
                     {
                        data = compressedData.Take(compLength).ToArray();
                        IsReadyDataCompressed = true;
                     }
                  }

                  _ReadyData = data;
               }
            }

            return _ReadyData;
         }
      }

      // handle Streaming bit
      public uint? StreamId { get; private set; }

      public const int SEQUENCE_SIZE = 8192;

      public const uint PSLIP_FLAG_LZF  = 0x00000001;          // 1 in hex = 00000001
      public const int  PSLIP_FLAG_HALT = (int)0x00000002;     // 2 hex = 00000002

      // placeholder key material
      internal static byte[] ArcSeed = new byte[64];

      public const uint CRC_INIT = 7;

      public LorsatixXmlRpcCommand(BinaryReader command, uint? streamId, uint sequenceId = 0)
      {
         Command = command ?? new BinaryReader(new MemoryStream(0));
         StreamId = streamId;
         SequenceId = sequenceId;
      }

      public void Dispose()
      {
         if ( Command != null )
         {
            Command.Dispose();
         }
      }

      public void SetPayload(BinaryReader command, uint? streamId = null, uint sequenceId = 0)
      {
         if ( Command != null )
         {
            Command.Dispose();
         }

         Command = command ?? new BinaryReader(new MemoryStream(0));
         StreamId = streamId;
         SequenceId = sequenceId;
      }

      private long PreviousCommandStart = -1;
      public void Rewind()
      {
         Command.BaseStream.Seek(PreviousCommandStart, SeekOrigin.Begin);
         _ReadyData = null;
         --SequenceId;
      }

      public override int WriteToBuffer(byte[] buffer, ushort MessageIndex)
      {
         uint crc = LorsatixXmlRpcCommand.CRC_INIT;

         // write the CRC for the ready data
         crc = ~CRCStream.CRC32(ReadyData, 0, ReadyData.Length, crc);

         // create a random Preseed array
         byte[] preseed = new byte[8];
         using ( RandomNumberGenerator r = RandomNumberGenerator.Create() )
         {
            r.GetBytes(preseed);
         }

         // update the CRC over the preseed
         crc = ~CRCStream.CRC32(preseed, 0, preseed.Length, crc);

         // build the seed
         byte[] seed = new byte[32];
         int seedOffset = 0;

         // copy the Preseed into the seed
         Buffer.BlockCopy(preseed, 0, seed, seedOffset, preseed.Length);
         seedOffset += preseed.Length;

         // use the seed to generate a key.
         RC4 rc = new RC4(); 

         // copy 24 bytes of ArcSeed into the seed, following the Preseed
         Buffer.BlockCopy(ArcSeed, 0, seed, seedOffset, 24);
         // assign the seed to the RC4 key field
         rc.Key = seed;

         seedOffset += rc.Key.Length;

         // instantiate an 8 byte array
         byte[] encrypted = new byte[8];

         // the 8 bytes are the start of the seed, i.e. the Preseed
         Buffer.BlockCopy(seed, 0, encrypted, 0, 8);

         // fill the rest of the seed after the first 8 bytes with 0xFF
         for ( int i = 8; i < seed.Length; ++i )
         {
            seed[i] = 0xFF;
         }

         uint flag = (IsReadyDataCompressed ? PSLIP_FLAG_LZF : 0);
         if ( HaltFlag )
         {
            flag |= PSLIP_FLAG_HALT;
         }

            // creates a 4 byte array
         byte[] flagBytes = new byte[sizeof(uint)];

            // writes the flag into the array as a Big Endian uint
         BinaryHelper.WriteBigEndianUInt(flagBytes, 0, flag);

         // does the encode again - changes our byte array to a new encrypted set
         byte[] encodedFlags = new byte[flagBytes.Length];
         Encode(rc, encodedFlags, 0, flagBytes, 0, flagBytes.Length);

         crc = ~CRCStream.CRC32(flagBytes, 0, flagBytes.Length, crc);

         // gets our entire ready data buffer and encrypts it
         byte[] encodedMessage = new byte[ReadyData.Length];
         Encode(rc, encodedMessage, 0, ReadyData, 0, ReadyData.Length);

         // checksum over the ready data, preseed and flags
         byte[] encodedChecksum = new byte[sizeof(uint)];
         BinaryHelper.WriteBigEndianUInt(encodedChecksum, 0, crc);

         // is intended to be the full final message being sent
         int offset = 0;

         // the beginning of the message takes the PSLIP_END concept as a means of identifying the end and beginning of a message
         buffer[offset++] = PSlip.PSLIP_END;

         // writes the escaped contents into the message buffer
         // adds the length of the escaped sections to the offset
         offset += PSlip.Copy(buffer, offset, encrypted);
         offset += PSlip.Copy(buffer, offset, encodedFlags);
         offset += PSlip.Copy(buffer, offset, encodedMessage);
         offset += PSlip.Copy(buffer, offset, encodedChecksum);

         // writes an ending PSLIP_END
         buffer[offset++] = PSlip.PSLIP_END;

         IncrementState();

         return offset;
      }

      protected void Encode(RC4 rc, byte[] dest, int destOffset, byte[] src, int srcOffset, int length) => rc.Encode(dest, destOffset, src, srcOffset, length);

      private void IncrementState()
      {
         ++SequenceId;
         _ReadyData = null;
      }

      protected override string VirtualToString()
      {
         return string.Format("StreamID {0:X4}, SequenceID {1:X4}", StreamId, SequenceId);
      }
   }
}
