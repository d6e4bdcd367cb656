using System.Collections;

namespace BackEnd
{
    /// <summary>
    /// The key/value body of a request. Keys are kept sorted, as the request signature needs them;
    /// adding a key again replaces its value, and a nested Param is sent as an object.
    /// </summary>
    public class Param
    {
        private readonly SortedList values = new SortedList();

        public Param Add(string key, object value)
        {
            values[key] = value;
            return this;
        }

        public Param Remove(string key)
        {
            values.Remove(key);
            return this;
        }

        public bool ContainsKey(string key) => values.ContainsKey(key);

        public object this[string key]
        {
            get => values[key];
            set => values[key] = value;
        }

        public ICollection Keys => values.Keys;

        public int Count => values.Count;

        public void Clear() => values.Clear();

        /// <summary>The body as a SortedList, nested Params included as SortedLists.</summary>
        public SortedList GetValue()
        {
            var result = new SortedList();
            foreach (DictionaryEntry entry in values)
            {
                result[entry.Key] = entry.Value is Param nested ? nested.GetValue() : entry.Value;
            }
            return result;
        }

        public string GetJson() => Newtonsoft.Json.JsonConvert.SerializeObject(GetValue());

        public object Clone()
        {
            var copy = new Param();
            foreach (DictionaryEntry entry in values)
            {
                copy.values[entry.Key] = entry.Value is Param nested ? nested.Clone() : entry.Value;
            }
            return copy;
        }

        public override string ToString() => GetJson();
    }

    /// <summary>Row conditions for a table read: each Equal adds one "column equals value".</summary>
    public class Where
    {
        private readonly SortedList conditions = new SortedList();

        public Where Equal(string key, object value)
        {
            conditions[key] = value;
            return this;
        }

        public SortedList GetValue() => (SortedList)conditions.Clone();

        public string GetJson() => Newtonsoft.Json.JsonConvert.SerializeObject(conditions);
    }

    /// <summary>Page key of a table read: the key the previous page ended on.</summary>
    public class FirstKey
    {
        public string FirstKeyString;

        public FirstKey(string firstKey)
        {
            FirstKeyString = firstKey;
        }
    }

    /// <summary>Page key of a group list: the uuid the previous page ended on.</summary>
    public class LastEvaluatedKey
    {
        public string uuid;

        public LastEvaluatedKey(string uuid)
        {
            this.uuid = uuid;
        }
    }

    /// <summary>Whose rows a table read returns: the player's own or anyone's.</summary>
    public enum OwnershipMode
    {
        MY,
        OTHER,
    }

    /// <summary>Which read endpoint a table read goes through.</summary>
    internal enum ReadKind
    {
        V1,
        MyData,
    }
}
