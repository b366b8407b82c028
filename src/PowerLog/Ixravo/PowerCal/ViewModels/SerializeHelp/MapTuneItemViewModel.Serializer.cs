/*
 * Converts tune-item view models to and from JSON with Newtonsoft.Json. The converter writes a map
 * view model as an object with a type name plus its tuned and fixed maps. It writes a DataTable as
 * {"Rows":[[...],...]} and reads both back by walking tokens in exactly that layout. The
 * serializer class chooses the target type by searching the text for a view-model name. Before
 * deserializing, it checks every "$type" property against an allowed set of assemblies.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Calibrations.CalibrationItems;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ixravo.PowerCal.ViewModels.Functions;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Maps;

namespace Ixravo.PowerCal.ViewModels.SerializeHelp
{
    class TuneItemConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => 
            new[] { typeof(DataTable), typeof(MapTuneItemViewModel) }.Contains(objectType);
        
        enum Sections
        {
            OuterTable,
            Rows,
            ColumnValues,
            MapVm,
            TunedItem,
            FixedItem
        }

        /// <summary>
        /// MoveIf checks the current token before advancing. AssertMove takes a condition already
        /// evaluated on the current token, then advances.
        /// </summary>
        void MoveIf(JsonReader reader, JsonToken tokenType, Enum context)
        {
            if (reader.TokenType != tokenType)
            {
                throw new Exception($"Parsing failed, expected {tokenType} in {context.ToString()} section");
            }
            reader.Read();
        }
        void AssertMove(JsonReader reader, bool cond, Enum context)
        {
            if (!cond)
            {
                throw new Exception($"Parsing failed in {context.ToString()} section");
            }
            reader.Read();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (objectType == typeof(MapTuneItemViewModel))
            {
                // Properties must appear in the order WriteJson emits them: "$type", "TunedItem",
                // "FixedItem". Any reordering or extra property throws.
                MoveIf(reader, JsonToken.StartObject, Sections.MapVm);
                AssertMove(reader, reader.TokenType == JsonToken.PropertyName && "$type" == (string) reader.Value, Sections.MapVm);
                AssertMove(reader,reader.ValueType == typeof(string) && typeof(MapTuneItemViewModel).FullName == (string)reader.Value, Sections.MapVm);
                AssertMove(reader, reader.TokenType == JsonToken.PropertyName && "TunedItem" == (string)reader.Value, Sections.TunedItem);
                // Deserialize leaves the reader on the map's closing brace, so the following
                // MoveIf steps past it to reach the next property.
                var t = serializer.Deserialize<Map>(reader);
                MoveIf(reader, JsonToken.EndObject, Sections.MapVm);
                
                AssertMove(reader, reader.TokenType == JsonToken.PropertyName && "FixedItem" == (string)reader.Value, Sections.FixedItem);
                var f = serializer.Deserialize<Map>(reader);
                MoveIf(reader, JsonToken.EndObject, Sections.MapVm);
                MoveIf(reader, JsonToken.EndObject, Sections.MapVm);

                // MapData receives the fixed map first and the tuned map second. Both function
                // view-model arguments are null.
                return new MapTuneItemViewModel(new TuneItemDataModels.MapData(f, t), (FunctionTuneItemViewModelEx)null,
                    (FunctionTuneItemViewModelEx)null);
            }
            else if(objectType == typeof(DataTable))
            {
                var rows = new List<List<object>>();
                var currentRow = new List<object>();

                MoveIf(reader, JsonToken.StartObject, Sections.OuterTable);
                AssertMove(reader, reader.TokenType == JsonToken.PropertyName && "Rows" == (string) reader.Value, Sections.OuterTable);
                MoveIf(reader, JsonToken.StartArray, Sections.Rows);
                
                // Each inner array becomes one row of raw token values. A new list is started
                // after each row, so rows do not share storage.
                while (reader.TokenType != JsonToken.EndArray)
                {
                    MoveIf(reader, JsonToken.StartArray, Sections.ColumnValues);
                    while (reader.TokenType != JsonToken.EndArray)
                    {
                        currentRow.Add(reader.Value);
                        reader.Read();
                    }
                    MoveIf(reader, JsonToken.EndArray, Sections.Rows);
                    rows.Add(currentRow);
                    currentRow = new List<object>();
                }
                
                // After stepping past the outer array, the closing brace of the table object is
                // checked but not consumed.
                MoveIf(reader, JsonToken.EndArray, Sections.OuterTable);
                if (reader.TokenType != JsonToken.EndObject)
                {
                    throw new Exception($"Parsing failed, expected {JsonToken.EndObject} in {Sections.OuterTable.ToString()} section");
                }
                
                var table = new DataTable();
                // The column count comes from the first row, and every column is typed double. An
                // empty "Rows" array makes rows[0] throw. A later row shorter than the first
                // throws, and any extra values are ignored.
                for (int k = 0; k < rows[0].Count; k++)
                {
                    table.Columns.Add(new DataColumn($"{k}",typeof(double)));
                }

                for (int i = 0; i < rows.Count; i++)
                {
                    var row = table.NewRow();
                    table.Rows.Add(row);
                    for (int j = 0; j < table.Columns.Count; ++j)
                    {
                        row[j] = rows[i][j];
                    }
                }
            
                return table;
            }

            // For any other requested type, one token is skipped and null is returned.
            reader.Read();
            return null;   
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is MapTuneItemViewModel mapVm)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("$type");
                writer.WriteValue(mapVm.GetType().FullName);

                writer.WritePropertyName("TunedItem");
                serializer.Serialize(writer, mapVm.TunableCalItem);
                writer.WritePropertyName("FixedItem");
                serializer.Serialize(writer, mapVm.FixedCalItem);
                writer.WriteEndObject();
                return;
            }
            
            if(value is DataTable dataTable)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("Rows");
                writer.WriteStartArray();
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    var row = dataTable.Rows[i];
                    writer.WriteStartArray();
                    for (int j = 0; j < dataTable.Columns.Count; j++)
                    {
                        var cell = row[j];
                        // A cell holding a MapValueViewModel is written as its CurrentValue, so
                        // only plain values reach the JSON.
                        if (cell is MapValueViewModel mvm)
                        {
                            writer.WriteValue(mvm.CurrentValue);
                        }
                        else
                        {
                            writer.WriteValue(cell);
                        }
                    }
                    writer.WriteEndArray();
                }

                writer.WriteEndArray();
                writer.WriteEndObject();
                return;
            }

            // For any value other than these two types, a JSON null is written.
            writer.WriteValue((object)null);
        }
    }

    public class TuneItemViewModelSerializer
    {
        public static string Serialize(IBaseTuneItemViewModel tuneItemVm)
        {
            // Auto writes "$type" only where the runtime type differs from the declared one. The
            // converter writes the map type name itself.
            var settings = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.Auto,
                Converters = new []{new TuneItemConverter()}
            };

            return JsonConvert.SerializeObject(tuneItemVm, settings);
        }

        public static IBaseTuneItemViewModel Deserialize(string serializedJson)
        {
            var settings = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.Auto,
                Converters = new []{new TuneItemConverter()}
            };

            // Matching is by substring anywhere in the text, and the checks run in this order. For
            // example, JSON containing both "ScalarTuneItemViewModel" and "MapTuneItemViewModel"
            // is read as a scalar. Text matching none of the names throws.
            if (serializedJson.IndexOf("ScalarTuneItemViewModel") != -1)
            {
                CheckTypeNames(serializedJson);
                return JsonConvert.DeserializeObject<Scalars.ScalarTuneItemViewModel>(serializedJson, settings);
            }
            else if (serializedJson.IndexOf("FunctionTuneItemViewModelEx") != -1)
            {
                CheckTypeNames(serializedJson);
                return JsonConvert.DeserializeObject<FunctionTuneItemViewModelEx>(serializedJson, settings);
            }
            else if (serializedJson.IndexOf("MapTuneItemViewModel") != -1)
            {
                CheckTypeNames(serializedJson);
                return JsonConvert.DeserializeObject<MapTuneItemViewModel>(serializedJson, settings);
            }

            throw new Exception("Can't figure it out");
        }

        private static void CheckTypeNames(string serializedJson)
        {
            // If the root is a bare value rather than an object or array, no "$type" check is
            // made.
            var root = JToken.Parse(serializedJson) as JContainer;
            if (root == null)
            {
                return;
            }
            foreach (var property in root.DescendantsAndSelf().OfType<JProperty>().Where(p => p.Name == "$type"))
            {
                // The lookup does not throw on unknown names. A name that resolves to no type
                // passes only if it equals the map view model's full name, which is the string the
                // converter writes. A resolved type must pass IsProgramType.
                var type = Type.GetType((string)property.Value, false);
                if (type == null ? (string)property.Value != typeof(MapTuneItemViewModel).FullName : !IsProgramType(type))
                {
                    throw new JsonSerializationException($"Type {(string)property.Value} is not supported");
                }
            }
        }

        private static bool IsProgramType(Type type)
        {
            // Arrays, pointers and by-ref types are judged by their element type, so int[] passes
            // because int is primitive.
            if (type.HasElementType)
            {
                return IsProgramType(type.GetElementType());
            }
            // A generic type from the same assembly and namespace as List<> passes only if every
            // type argument passes. For example, List<Map> passes through Map's assembly.
            if (type.IsGenericType && type.Assembly == typeof(List<>).Assembly && type.Namespace == typeof(List<>).Namespace)
            {
                return type.GetGenericArguments().All(IsProgramType);
            }
            var assembly = type.Assembly;
            // Other types pass only if they are primitive, string, or defined in one of the listed
            // assemblies. A decimal is not primitive, so it fails.
            return type.IsPrimitive || type == typeof(string)
                || assembly == typeof(TuneItemViewModelSerializer).Assembly
                || assembly == typeof(IBaseTuneItemViewModel).Assembly
                || assembly == typeof(MapTuneItemViewModel).Assembly
                || assembly == typeof(FunctionTuneItemViewModelEx).Assembly
                || assembly == typeof(Scalars.ScalarTuneItemViewModel).Assembly
                || assembly == typeof(TuneItemDataModels.MapData).Assembly
                || assembly == typeof(Map).Assembly;
        }
    }
}
