using System;

namespace Devices.Communication.Lorsatix.Internal
{
   /// <summary>
   /// SLIP-style byte stuffing: END marks frame boundaries, so any END or ESC inside a payload
   /// travels as ESC followed by ESC_END or ESC_ESC.
   /// </summary>
   public class PSlip
   {
      public const int PSLIP_END     = 0x13;
      public const int PSLIP_ESC     = 0x34;
      public const int PSLIP_ESC_END = 0x2C;
      public const int PSLIP_ESC_ESC = 0x02;

      /// <param name="src">The buffer to be unescaped.  Contains (garbage) bytes (from any previous messages).</param>
      /// <param name="dest">The buffer to place the de-escaped data into.  Note that it is the caller's responsibility to make sure that this buffer is big enough.</param>
      /// <param name="offset">The index in the src array to start de-escaping from</param>
      /// <param name="rawMessageLength">The length of the escaped data (not including the inital or final PSLIP.END).</param>
      /// <returns>The number of properly de-escaped bytes in the dest buffer.</returns>
      public static int Unescape( byte[] src, byte[] dest, int offset, int rawMessageLength, ref string errorMessage )
      {
         int destLimit = 0;
         bool success = true;
         bool isCurrentByteEscaped = false;

         // srcLimit is exclusive. Unescaped output is never longer than the input, so dest needs
         // at most rawMessageLength bytes.
         int srcLimit = offset + rawMessageLength;
         for ( int srcIndex = offset; srcIndex < srcLimit; ++srcIndex )
         {
            byte srcByte = src[srcIndex];
            if ( isCurrentByteEscaped )
            {
               if ( srcByte == PSLIP_ESC_ESC )
               {
                  dest[destLimit++] = PSLIP_ESC;
               }
               else if ( srcByte == PSLIP_ESC_END )
               {
                  dest[destLimit++] = PSLIP_END;
               }
               else
               {
                  // The new text is appended to whatever errorMessage already holds, so one string
                  // can collect errors across several calls.
                  errorMessage = string.Format("{0}Unexpected escaped character in XML RPC message: {1:X2}\n", errorMessage, srcByte );
                  success = false;
                  // Only ESC_ESC and ESC_END may follow ESC. Anything else stops decoding, and the
                  // method returns -1.
                  break;
               }
               isCurrentByteEscaped = false;
            }
            else
            {
               if ( srcByte == PSLIP_ESC )
               {
                  isCurrentByteEscaped = true;
               }
               else
               {
                  dest[destLimit++] = srcByte;
               }
            }
         }

         // If the last byte is a lone ESC, it is dropped and the method still succeeds.
         if ( success )
         {
            return destLimit;
         }

         return -1;
      }


      /// <returns>The number of bytes written to the buffer.</returns>
      public static int Copy( byte[] dest, int destOffset, byte[] src )
      { 
         // used to keep track of the rebuilt length
         int rebuiltOffset = 0;
         // count is the length of the original source
         int count = src.Length;

         // loops through the data
         for ( int i = 0; i < count; ++i )
         {
            byte srcByte = src[i];
            // Each END or ESC becomes two bytes, so dest needs up to 2 * src.Length bytes from
            // destOffset.
            switch ( srcByte )
            {
               case PSLIP_END:
                  // Postfix ++ writes ESC first, then shifts the second byte and all later bytes
                  // along by one.
                  dest[destOffset + i + rebuiltOffset++] = PSLIP_ESC;
                  dest[destOffset + i + rebuiltOffset] = PSLIP_ESC_END;
                  break;
               
               case PSLIP_ESC:
                  dest[destOffset + i + rebuiltOffset++] = PSLIP_ESC;
                  dest[destOffset + i + rebuiltOffset] = PSLIP_ESC_ESC;
                  break;
               
               default:
                  dest[destOffset + i + rebuiltOffset] = srcByte;
                  break;
            }
         }

         // returns the src.length + (the number of escape bytes added)
         return count + rebuiltOffset;
      }
   }
}
