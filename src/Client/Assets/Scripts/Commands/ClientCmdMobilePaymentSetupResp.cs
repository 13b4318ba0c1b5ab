/*
 * Decodes the mobile payment setup reply: header fields and a list of setup entries, each decoded
 * by its own MobilePaymentSetupDAO in array order.
 */
using System.Collections.ObjectModel;
using Kernys.Bson;

public class ClientCmdMobilePaymentSetupResp : BaseClientCmd
{
    public Collection<MobilePaymentSetupDAO> mpsList;

    public override void Decode(BSONObject obj)
    {
        this.id = obj["id"].int32Value;
        this.meta = obj["meta"].stringValue;
        this.errorCode = (int)obj["errorCode"];

        // When mpsList is absent the field stays null, while an empty array gives an empty
        // collection.
        if (!obj["mpsList"].isNone)
        {
            this.mpsList = new Collection<MobilePaymentSetupDAO>();
            BSONArray array = (BSONArray)obj["mpsList"];
            for (int index = 0; index < array.Count; ++index)
            {
                MobilePaymentSetupDAO item = new MobilePaymentSetupDAO();
                item.Decode(array[index]);
                this.mpsList.Add(item);
            }
        }
    }
}
