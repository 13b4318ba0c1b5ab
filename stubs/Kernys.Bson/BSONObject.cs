// Stands in for Kernys.Bson's BSONObject (SimpleBSON library): a document, keys kept in insertion order.
using System.Collections.Generic;

namespace Kernys.Bson
{
    public class BSONObject : BSONValue
    {
        internal readonly OrderedDictionary<string, BSONValue> items = new OrderedDictionary<string, BSONValue>();

        public BSONObject() : base(Kind.Object, null) { }

        public override BSONValue this[string key]
        {
            get { BSONValue v; return items.TryGetValue(key, out v) ? v : new BSONValue(); }
            set { items[key] = value ?? new BSONValue(); }
        }

        public override bool ContainsKey(string key) { return items.ContainsKey(key); }
    }
}
