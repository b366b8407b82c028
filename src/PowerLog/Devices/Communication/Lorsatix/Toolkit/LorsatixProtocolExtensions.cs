/*
 * Adds a baud check to any ILorsatixProtocol. It sends a BaudCheck command, waits up to ten
 * seconds for a reply, pauses 200 ms and flushes the channel. It returns true only when the
 * reply's Response is BaudOkay.
 */
using Devices.Common.Toolkit;
using Devices.Communication.Lorsatix.Interfaces;
using Devices.Communication.Lorsatix.Protocol.Command;
using Devices.Communication.Lorsatix.Protocol.Message;
using System;
using System.Threading.Tasks;

namespace Devices.Communication.Lorsatix.Toolkit
{
   public static class LorsatixProtocolExtensions
   {
      public static async Task<bool> BaudCheck(this ILorsatixProtocol protocol)
      {
         var response = await protocol.SendAndReceive<LorsatixMessage>(new PlainLorsatixCommand(LorsatixCommand.BaudCheck, true), TimeSpan.FromSeconds(10));
         // quick sanity wait
         await Task.Delay(200);
         //check for any residual bad characters and clear
         protocol.FlushChannel( true );

         return response.Response == LorsatixCommand.BaudOkay;
      }
   }
}
