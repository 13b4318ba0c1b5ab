/*
 * Builds a lookup of campaign chapters from the campaign entries in the static data, keyed by
 * chapter id, and hands chapters out by id. Read must run before GetChapter, and each call to Read
 * replaces the whole lookup.
 */
using System.Collections.Generic;

using UnityEngine;

public static class Campaign
{
    private static Dictionary<int, CampaignChapter> chapters = null;

    public static void Read(StaticFileDAO data)
    {
        int dataCount = data.campaigns.Count;
        chapters = new Dictionary<int, CampaignChapter>(dataCount);

        CampaignChapter chapter = null;
        MetaBattleUserDAO[] opponents;
        string bossId;

        MetaBattleUserDAO[] emptyOpponents = new MetaBattleUserDAO[0];
        int opponentCount;
        // Each entry's opponent list is copied into a fresh array, and the last opponent is taken
        // as the boss. An entry with no opponents gets the shared empty array and an empty boss
        // id.
        foreach (var chapterEntry in data.campaigns)
        {
            opponentCount = chapterEntry.opponents.Count;
            if (opponentCount > 0)
            {
                opponents = new MetaBattleUserDAO[opponentCount];
                for (int opponentIndex = 0; opponentIndex < opponentCount; opponentIndex++)
                    opponents[opponentIndex] = chapterEntry.opponents[opponentIndex];

                bossId = chapterEntry.opponents[opponentCount - 1].id;
            }
            else
            {
                Debug.LogWarning("The number of opponents in campaign chapter #" + chapterEntry._id +
                    " is " + opponentCount + ", which is suspicious! Please correct it in the server's database. (Sam T.)");
                opponents = emptyOpponents;
                bossId = string.Empty;
            }

            chapter = new CampaignChapter(opponents, bossId, chapterEntry.follower, chapterEntry.name_ref, chapterEntry._id);
            // Dictionary.Add throws if two entries share the same _id.
            Campaign.chapters.Add(chapterEntry._id, chapter);
        }

        return;
    }

    /// <summary>
    /// Returns null for an id that Read did not load.
    /// </summary>
    public static CampaignChapter GetChapter(int chapterID)
    {
        CampaignChapter chapter = null;
        if (Campaign.chapters.ContainsKey(chapterID))
            chapter = Campaign.chapters[chapterID];
        return chapter;
    }
}
