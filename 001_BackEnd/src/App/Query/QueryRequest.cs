/*
 * Holds the inputs of one query: a source, a list of items, optional tags, a start offset and a
 * limit, each read and replaced through a Get/Set pair. Every constructor chains down to the one
 * taking only the source, so the source is set first and the other values follow in the order
 * items, tags, start, limit. Fields that an overload does not set keep their defaults: null for
 * the lists and zero for start and limit.
 */
using System.Collections.Generic;

namespace App.Query
{
    [H6iGViWYgxBsI8g9iu7.yyeyoPWquRtku0FLwaN]
    internal class QueryRequest
    {
        private hE6CI6kvyx12NDoecZZ.XnEbZrkZN3acHqwTvPF source;
        private System.Collections.IList items;
        private int start;
        private System.Collections.IList tags;
        private int limit;

        internal hE6CI6kvyx12NDoecZZ.XnEbZrkZN3acHqwTvPF GetSource()
        {
            return source;
        }

        internal void SetSource(hE6CI6kvyx12NDoecZZ.XnEbZrkZN3acHqwTvPF value)
        {
            source = value;
        }

        internal System.Collections.IList GetItems()
        {
            return items;
        }

        internal void SetItems(System.Collections.IList value)
        {
            items = value;
        }

        internal int GetStart()
        {
            return start;
        }

        internal void SetStart(int value)
        {
            start = value;
        }

        internal System.Collections.IList GetTags()
        {
            return tags;
        }

        internal void SetTags(System.Collections.IList value)
        {
            tags = value;
        }

        internal int GetLimit()
        {
            return limit;
        }

        internal void SetLimit(int value)
        {
            limit = value;
        }

        // constructor
        internal QueryRequest(hE6CI6kvyx12NDoecZZ.XnEbZrkZN3acHqwTvPF source)
        {
            // Every other constructor reaches this one through its this(...) chain, so the source
            // is set on every path.
            SetSource(source);
        }

        internal QueryRequest(hE6CI6kvyx12NDoecZZ.XnEbZrkZN3acHqwTvPF source, System.Collections.IList items) : this(source)
        {
            SetItems(items);
        }

        /// <summary>
        /// A single item is wrapped in a new one-element List&lt;object&gt;, so GetItems returns a
        /// list the caller does not hold a reference to.
        /// </summary>
        internal QueryRequest(hE6CI6kvyx12NDoecZZ.XnEbZrkZN3acHqwTvPF source, object item1) : this(source)
        {
            SetItems(new List<object> { item1 });
        }

        internal QueryRequest(hE6CI6kvyx12NDoecZZ.XnEbZrkZN3acHqwTvPF source, System.Collections.IList items, System.Collections.IList tags) : this(source, items)
        {
            SetTags(tags);
        }

        internal QueryRequest(hE6CI6kvyx12NDoecZZ.XnEbZrkZN3acHqwTvPF source, System.Collections.IList items, int start) : this(source, items)
        {
            SetStart(start);
        }

        /// <summary>
        /// When the extra argument is an int, overload resolution picks this overload over the one
        /// taking object tag1: new QueryRequest(s, x, 3) sets start to 3 and leaves tags null.
        /// </summary>
        internal QueryRequest(hE6CI6kvyx12NDoecZZ.XnEbZrkZN3acHqwTvPF source, object item1, int start) : this(source, item1)
        {
            SetStart(start);
        }

        internal QueryRequest(hE6CI6kvyx12NDoecZZ.XnEbZrkZN3acHqwTvPF source, object item1, object tag1) : this(source, item1)
        {
            SetTags(new List<object> { tag1 });
        }

        internal QueryRequest(hE6CI6kvyx12NDoecZZ.XnEbZrkZN3acHqwTvPF source, System.Collections.IList items, System.Collections.IList tags, int start) : this(source, items, tags)
        {
            SetStart(start);
        }

        internal QueryRequest(hE6CI6kvyx12NDoecZZ.XnEbZrkZN3acHqwTvPF source, System.Collections.IList items, int start, int limit) : this(source, items, start)
        {
            SetLimit(limit);
        }

        internal QueryRequest(hE6CI6kvyx12NDoecZZ.XnEbZrkZN3acHqwTvPF source, object item1, int start, int limit) : this(source, item1, start)
        {
            SetLimit(limit);
        }

        /// <summary>
        /// Builds the one-item list and one-tag list first, then sets start.
        /// </summary>
        internal QueryRequest(hE6CI6kvyx12NDoecZZ.XnEbZrkZN3acHqwTvPF source, object item1, object tag1, int start) : this(source, item1, tag1)
        {
            SetStart(start);
        }
    }
}
