// Stands in for Kernys.Bson's BSONValue (SimpleBSON library): one BSON value, None for null or a missing key.
using System;
using System.Text;

namespace Kernys.Bson
{
    public class BSONValue
    {
        internal enum Kind { None, Double, String, Binary, Boolean, Int32, Int64, Object, Array }

        internal readonly Kind kind;
        internal readonly object value;

        internal BSONValue() { kind = Kind.None; }
        internal BSONValue(Kind kind, object value) { this.kind = value == null && kind != Kind.Object && kind != Kind.Array ? Kind.None : kind; this.value = value; }
        public BSONValue(int v) : this(Kind.Int32, v) { }
        internal BSONValue(long v) : this(Kind.Int64, v) { }
        internal BSONValue(double v) : this(Kind.Double, v) { }
        public BSONValue(bool v) : this(Kind.Boolean, v) { }
        internal BSONValue(string v) : this(Kind.String, v) { }
        internal BSONValue(byte[] v) : this(Kind.Binary, v) { }

        public bool isNone { get { return kind == Kind.None; } }

        public virtual BSONValue this[string key]
        {
            get { return new BSONValue(); }
            set { throw new InvalidOperationException("BSON value of type " + kind + " has no keys"); }
        }

        public virtual bool ContainsKey(string key) { return false; }

        public virtual void Add(BSONValue value) { throw new InvalidOperationException("BSON value of type " + kind + " is not an array"); }

        public int int32Value
        {
            get
            {
                switch (kind)
                {
                    case Kind.Int32: return (int)value;
                    case Kind.Int64: return (int)(long)value;
                    case Kind.Double: return (int)(double)value;
                }
                throw Wrong("int32");
            }
        }

        public long int64Value
        {
            get
            {
                switch (kind)
                {
                    case Kind.Int32: return (int)value;
                    case Kind.Int64: return (long)value;
                    case Kind.Double: return (long)(double)value;
                }
                throw Wrong("int64");
            }
        }

        public double doubleValue
        {
            get
            {
                switch (kind)
                {
                    case Kind.Int32: return (int)value;
                    case Kind.Int64: return (long)value;
                    case Kind.Double: return (double)value;
                    case Kind.None: return double.NaN;
                }
                throw Wrong("double");
            }
        }

        public string stringValue
        {
            get
            {
                switch (kind)
                {
                    case Kind.String: return ((string)value).TrimEnd('\0');
                    case Kind.Int32:
                    case Kind.Int64:
                    case Kind.Double: return value.ToString();
                    case Kind.Binary: return Encoding.UTF8.GetString((byte[])value);
                }
                throw Wrong("string");
            }
        }

        public bool boolValue
        {
            get
            {
                if (kind == Kind.Boolean) return (bool)value;
                throw Wrong("bool");
            }
        }

        internal byte[] binaryValue
        {
            get
            {
                if (kind == Kind.Binary) return (byte[])value;
                throw Wrong("binary");
            }
        }

        Exception Wrong(string wanted) { return new InvalidCastException("BSON value of type " + kind + " is not " + wanted); }

        public static implicit operator BSONValue(int v) { return new BSONValue(v); }
        public static implicit operator BSONValue(long v) { return new BSONValue(v); }
        public static implicit operator BSONValue(double v) { return new BSONValue(v); }
        public static implicit operator BSONValue(string v) { return new BSONValue(v); }
        public static implicit operator BSONValue(byte[] v) { return new BSONValue(v); }

        public static implicit operator int(BSONValue v) { return v.int32Value; }
        public static implicit operator long(BSONValue v) { return v.int64Value; }
        public static implicit operator double(BSONValue v) { return v.doubleValue; }
        public static implicit operator string(BSONValue v) { return v.stringValue; }
        public static implicit operator byte[](BSONValue v) { return v.binaryValue; }
    }
}
