/*
 * Collects named queries, each with key/value attributes, and renders them as a single pred_rpc
 * XML string. Start creates an empty builder, AddQuery and AddQueries append queries, AddAttribute
 * decorates only the query added last, and End emits one element per query in insertion order.
 */
using DevicesComm.Lorsatix;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Devices.Communication.Lorsatix.Toolkit
{
   public class CommandBuilder
   {

      public List<Query> Queries { get; set; } = new List<Query>();

      public static CommandBuilder Start()
      {
         return new CommandBuilder();
      }

   }

   public static class CommandBuilderExt
   {
      public static CommandBuilder AddQuery(this CommandBuilder builder, string name)
      {
         builder.Queries.Add(new Query { Name = name });
         return builder;
      }

      public static CommandBuilder AddQueries(this CommandBuilder builder, IEnumerable<Query> queries) 
      {
         builder.Queries.AddRange(queries);
         return builder;
      }

      /// <summary>
      /// With no queries added yet, Last throws instead of returning null.
      /// </summary>
      public static CommandBuilder AddAttribute(this CommandBuilder builder, string key, string value)
      {
         builder.Queries.Last()?.Attributes.Add(key, value);
         return builder;
      }

      public static string End(this CommandBuilder builder)
      {
         // End never fills the literal {0} in the seq attribute.
         var result = new StringBuilder("<pred_rpc seq=\"{0}\">");
         foreach (var query in builder.Queries)
         {
            // A query without attributes still gets the separating space, e.g. query="a"  />.
            result.Append("<pred_rpc_query query=\"" + query.Name + "\" " + string.Join(" ", query.Attributes.Select(kv => $"{kv.Key}=\"{kv.Value}\"")) + " />");
         }
         return result.Append("</pred_rpc>").ToString();
      }
   }
}
