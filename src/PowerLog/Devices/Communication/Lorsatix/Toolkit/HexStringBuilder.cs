/*
 * Accumulates bytes and renders them as an uppercase hex string with two digits per byte. Byte
 * appends one byte, while Word and Long append 2 and 4 bytes written by BinaryHelper. End(length)
 * first forces the byte list to exactly that size.
 */
using Common;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Devices.Communication.Lorsatix.Toolkit
{
   public class HexStringBuilder
   {
      public List<byte> Bytes = new List<byte>();

      public static HexStringBuilder Start()
      {
         return new HexStringBuilder();
      }
   }

   public static class HexStringBuilderExt
   {
      public static HexStringBuilder Byte(this HexStringBuilder builder, byte b)
      {
         builder.Bytes.Add(b);
         return builder;
      }

      public static HexStringBuilder Word(this HexStringBuilder builder, ushort us)
      {
         var ws = new byte[sizeof(ushort)];
         BinaryHelper.WriteBigEndianShort(ws, 0, us);
         builder.Bytes.AddRange(ws);
         return builder;
      }

      public static HexStringBuilder Long(this HexStringBuilder builder, uint ui)
      {
         var ul = new byte[sizeof(uint)];
         BinaryHelper.WriteBigEndianUInt(ul, 0, ui);
         builder.Bytes.AddRange(ul);
         return builder;
      }

      public static string End(this HexStringBuilder builder)
      {
         var result = new StringBuilder();
         foreach(var b in builder.Bytes)
         {
            result.Append(b.ToString("X2"));
         }
         return result.ToString();
      }

      /// <summary>
      /// This changes the builder's own list. With 5 bytes and length 3, only the first 3 bytes are
      /// kept. With 5 bytes and length 6, one 0x00 byte is added, giving 12 hex digits.
      /// </summary>
      public static string End(this HexStringBuilder builder, int length)
      {
         if(builder.Bytes.Count == length)
         {
            return End(builder);
         }
         if (builder.Bytes.Count > length)
         {
            builder.Bytes = new List<byte>(builder.Bytes.Take(length));
         } else
         {
            builder.Bytes.AddRange(new byte[length - builder.Bytes.Count]);
         }
         return End(builder);
      }

   }
}
