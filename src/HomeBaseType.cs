public enum HomeBaseType
{
    PlayerHome,
    CampaignOpponent,
    ArenaOpponent,
    Replay
}
