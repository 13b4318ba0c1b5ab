/*
 * Decodes the crystal set reply: header fields, then an optional crystal and an optional crystal
 * stack.
 */
using Kernys.Bson;

public sealed class ClientCmdCrystalSetResp : BaseClientCmd
{
    public CrystalDAO crystal = null;
    public CrystalStackDAO crystalStack = null;

    public override void Decode(BSONObject obj)
    {
        this.id = obj["id"].int32Value;
        this.meta = obj["meta"].stringValue;
        this.errorCode = (int)obj["errorCode"];

        if (!obj["crystal"].isNone)
        {
            this.crystal = new CrystalDAO();
            this.crystal.Decode(obj["crystal"]);
        }

        // The two parts are checked independently, so either, both or neither may stay null
        // depending on which entries the server sent.
        if (!obj["crystalStack"].isNone)
        {
            this.crystalStack = new CrystalStackDAO();
            this.crystalStack.Decode(obj["crystalStack"]);
        }
    }
}
