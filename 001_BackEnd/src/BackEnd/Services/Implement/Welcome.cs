using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Backend.Services.Implement
{
    /// <summary>
    /// The oBIX query reply (&lt;obj&gt;&lt;str val="..."/&gt;...&lt;/obj&gt;) as JsonConvert.SerializeXmlNode
    /// gives it: {"obj":{"str":[{"@val":"..."}]}}.
    /// </summary>
    public class Welcome
    {
        [JsonProperty("obj")]
        public Obj Obj { get; set; }

        public static Welcome FromJson(string json) => JsonConvert.DeserializeObject<Welcome>(json);
    }

    /// <summary>
    /// Str starts as an empty list, so an obj without any str key deserializes to no items rather
    /// than null.
    /// </summary>
    public class Obj
    {
        /// <summary>One &lt;str&gt; comes as an object, several as an array.</summary>
        [JsonProperty("str")]
        [JsonConverter(typeof(SingleOrArrayConverter))]
        public List<Str> Str { get; set; } = new List<Str>();
    }

    public class Str
    {
        [JsonProperty("@val")]
        public string Val { get; set; }
    }

    internal class SingleOrArrayConverter : JsonConverter<List<Str>>
    {
        public override List<Str> ReadJson(JsonReader reader, Type objectType, List<Str> existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            // A lone str object is wrapped in a one-item list, so callers always get a list
            // whether the reply held one value or several.
            return token.Type == JTokenType.Array ? token.ToObject<List<Str>>(serializer) : new List<Str> { token.ToObject<Str>(serializer) };
        }

        public override void WriteJson(JsonWriter writer, List<Str> value, JsonSerializer serializer)
        {
            // This always writes an array, even for one item, so serializing and reading back
            // never restores the single-object form.
            serializer.Serialize(writer, value);
        }
    }
}
