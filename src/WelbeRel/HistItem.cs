/*
 * Holds one calculator history entry and controls how it is written to and read from JSON. The
 * JsonConverter attribute makes Json.NET use HistoryItemSerializer whenever a history_item is
 * serialized or deserialized, which _History relies on for its one-object-per-line file. Writing
 * emits five named properties in a fixed order, and reading takes them back by position.
 */
using Android.Graphics;
using ElriRix;

using CNmcsRslt = ElriRix.Err;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace WelbeRel
{
    [JsonConverter(typeof(HistoryItemSerializer))]
    public class history_item
    {
        /// <summary>
        /// An Err result is not kept: RES becomes null, so only the text in result still carries
        /// the error.
        /// </summary>
        public history_item(string equation, string resultText, Mth Res, string timeText, HistType histType)
        {
            equ = equation;
            result = resultText;
            time = timeText;
            mode = histType;
            RES = Res;
            if (Res is Err)
            {
                RES = null;
            }
        }
        /// <summary>
        /// Parameterless constructor used by ReadJson, which fills the properties through an object
        /// initializer.
        /// </summary>
        public history_item() { }
        public string equ { get; set; }
        public Mth RES { get; set; }
        public string time { get; set; }
        public HistType mode { get; set; }
        public string result { get; set; }
    }

    public class HistoryItemSerializer : JsonConverter
    {
        /// <summary>
        /// Returns true for any type; in the shown code the converter is attached only through the
        /// attribute on history_item.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType,
            object existingValue, JsonSerializer serializer)
        {
            // Properties are read by position, not by name: 0 equ, 1 result, 2 RES, 3 time, 4
            // mode, matching the order WriteJson uses. An object with fewer than five properties
            // throws an index error, and reordered properties land in the wrong fields. mode is
            // read as text and parsed with Int32.Parse, so it must hold a whole number.
            var jsonItems = Newtonsoft.Json.Linq.JObject.Load(reader).Properties().ToList();

            return new history_item
            {
                equ = (string)jsonItems[0].Value,
                result = (string)jsonItems[1].Value,
                RES = jsonItems[2].Value.Type == Newtonsoft.Json.Linq.JTokenType.Null ? null : Mth.MthFromStr(jsonItems[2].Value.ToString()),
                time =(string) jsonItems[3].Value,
                mode = (HistType)Int32.Parse((string)jsonItems[4].Value)
            };
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var item = value as history_item;
            writer.WriteStartObject();

            writer.WritePropertyName("equ");
            serializer.Serialize(writer, item.equ);

            writer.WritePropertyName("res");
            serializer.Serialize(writer, item.result);

            writer.WritePropertyName("RES");
            // Only a Cmplx result is written as a value; any other Mth value, or null, is written
            // as JSON null, which ReadJson turns back into a null RES.
            serializer.Serialize(writer, item.RES as Cmplx);

            writer.WritePropertyName("time");
            serializer.Serialize(writer, item.time);

            writer.WritePropertyName("mode");
            serializer.Serialize(writer, item.mode);
            writer.WriteEndObject();
        }
    }
}
