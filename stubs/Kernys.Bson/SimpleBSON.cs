// Stands in for Kernys.Bson's SimpleBSON (SimpleBSON library): binary BSON in and out, done by MongoDB.Bson.
using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace Kernys.Bson
{
    public static class SimpleBSON
    {
        public static byte[] Dump(BSONObject obj) { return ToMongo(obj).AsBsonDocument.ToBson(); }

        public static BSONObject Load(byte[] data) { return (BSONObject)FromMongo(BsonSerializer.Deserialize<BsonDocument>(data)); }

        static BsonValue ToMongo(BSONValue v)
        {
            switch (v.kind)
            {
                case BSONValue.Kind.Object:
                    BsonDocument doc = new BsonDocument();
                    foreach (var kv in ((BSONObject)v).items) doc.Add(kv.Key, ToMongo(kv.Value));
                    return doc;
                case BSONValue.Kind.Array:
                    BsonArray arr = new BsonArray();
                    foreach (BSONValue item in ((BSONArray)v).items) arr.Add(ToMongo(item));
                    return arr;
                case BSONValue.Kind.Double: return new BsonDouble((double)v.value);
                case BSONValue.Kind.String: return new BsonString((string)v.value);
                case BSONValue.Kind.Binary: return new BsonBinaryData((byte[])v.value, BsonBinarySubType.Binary);
                case BSONValue.Kind.Boolean: return (bool)v.value ? BsonBoolean.True : BsonBoolean.False;
                case BSONValue.Kind.Int32: return new BsonInt32((int)v.value);
                case BSONValue.Kind.Int64: return new BsonInt64((long)v.value);
                default: return BsonNull.Value;
            }
        }

        static BSONValue FromMongo(BsonValue v)
        {
            switch (v.BsonType)
            {
                case BsonType.Document:
                    BSONObject obj = new BSONObject();
                    foreach (BsonElement e in v.AsBsonDocument) obj[e.Name] = FromMongo(e.Value);
                    return obj;
                case BsonType.Array:
                    BSONArray arr = new BSONArray();
                    foreach (BsonValue item in v.AsBsonArray) arr.Add(FromMongo(item));
                    return arr;
                case BsonType.Double: return new BSONValue(v.AsDouble);
                case BsonType.String: return new BSONValue(v.AsString);
                case BsonType.Binary: return new BSONValue(v.AsBsonBinaryData.Bytes);
                case BsonType.Boolean: return new BSONValue(v.AsBoolean);
                case BsonType.Int32: return new BSONValue(v.AsInt32);
                case BsonType.Int64: return new BSONValue(v.AsInt64);
                case BsonType.Null: return new BSONValue();
            }
            throw new NotSupportedException("BSON type " + v.BsonType + " is not read");
        }
    }
}
