/*
 * Decodes a pushed achievement status update: the common header fields, then a status object that
 * stays null when its entry reports isNone.
 */
using Kernys.Bson;

public sealed class ClientCmdAchievementStatusUpdate : BaseClientCmd
{
    public AchievementStatusDAO status;

    public override void Decode(BSONObject obj)
    {
        this.id = obj["id"].int32Value;
        this.meta = obj["meta"].stringValue;
        this.errorCode = (int)obj["errorCode"];

        if (!obj["status"].isNone)
        {
            this.status = new AchievementStatusDAO();
            this.status.Decode(obj["status"]);
        }
    }
}
