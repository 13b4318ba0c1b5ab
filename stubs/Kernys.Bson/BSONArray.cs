// Stands in for Kernys.Bson's BSONArray (SimpleBSON library): a list of values.
using System.Collections.Generic;

namespace Kernys.Bson
{
    public class BSONArray : BSONValue
    {
        internal readonly List<BSONValue> items = new List<BSONValue>();

        public BSONArray() : base(Kind.Array, null) { }

        public int Count { get { return items.Count; } }

        public BSONValue this[int index]
        {
            get { return items[index]; }
        }

        public override void Add(BSONValue value) { items.Add(value ?? new BSONValue()); }
    }
}
