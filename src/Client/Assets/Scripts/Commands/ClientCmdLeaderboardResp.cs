/*
 * Decodes one leaderboard page: header fields, the page number and page count, and the items on
 * that page in server order.
 */
using System.Collections.ObjectModel;
using Kernys.Bson;

public sealed class ClientCmdLeaderboardResp : BaseClientCmd
{
    public Collection<LeaderboardItemDAO> items;
    public int totalPages;
    public int page;

    public override void Decode(BSONObject obj)
    {
        this.id = obj["id"].int32Value;
        this.meta = obj["meta"].stringValue;
        this.errorCode = (int)obj["errorCode"];

        this.totalPages = (int)obj["totalPages"];
        this.page = (int)obj["page"];

        // The paging numbers are read unconditionally, but items stays null when its entry reports
        // isNone.
        if (!obj["items"].isNone)
        {
            this.items = new Collection<LeaderboardItemDAO>();
            BSONArray array = (BSONArray)obj["items"];
            for (int i = 0; i < array.Count; ++i)
            {
                LeaderboardItemDAO item = new LeaderboardItemDAO();
                item.Decode(array[i]);
                this.items.Add(item);
            }
        }
    }
}
