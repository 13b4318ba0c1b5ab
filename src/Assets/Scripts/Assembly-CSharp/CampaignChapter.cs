/// <summary>
/// Read-only record of one loaded chapter, fixed by its constructor: the ordered opponents, the
/// boss id, the following chapter's id, a name reference and its own id.
/// </summary>
public sealed class CampaignChapter
{
    public CampaignChapter(MetaBattleUserDAO[] opponents, string bossId, int nextChapterID, int name_ref, int ChapterID)
    {
        this.Opponents = opponents;
        this.BossId = bossId;
        this.NextChapterID = nextChapterID;
        this.ChapterID = ChapterID;
        this.NameRef = name_ref; 
    }

    public MetaBattleUserDAO[] Opponents { get; private set; }

    public string BossId { get; private set; }

    public int NextChapterID { get; private set; }
    
    public int NameRef { get; private set; }
    
    public int ChapterID { get; private set; }
}
