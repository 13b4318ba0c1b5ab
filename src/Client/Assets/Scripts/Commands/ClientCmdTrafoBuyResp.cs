/*
 * Decodes the trafo purchase reply: header fields and an optional 64-bit trafo_end value, which
 * the helper converts and writes into the DateTime through ref; if the entry is absent, trafo_end
 * keeps default(DateTime).
 */
using System;
using Kernys.Bson;

public class ClientCmdTrafoBuyResp : BaseClientCmd
{
    public DateTime trafo_end;

    public override void Decode(BSONObject obj)
    {
        this.id = obj["id"].int32Value;
        this.meta = obj["meta"].stringValue;
        this.errorCode = (int)obj["errorCode"];

        if (!obj["trafo_end"].isNone)
        {
            GeneralHelper.DateTimeFromJavaTimestamp(ref this.trafo_end, obj["trafo_end"].int64Value);
        }
    }
}
