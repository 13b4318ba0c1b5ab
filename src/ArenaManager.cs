using System.Collections.Generic;
using UnityEngine;

// This static class fills the arena planet's bases with the arena opponents.
public static class ArenaManager
{

    private static bool inArena;

    public static void Initialize()
    {
        inArena = false;
    }//Initialize

    public static void NetworkSetup()
    {
        CommandProcessor.RegisterCallback(typeof(ClientCmdArenaOverviewResp), ArenaOverviewCallback, null);
    }//NetworkSetup

    public static void UpdateArena()
    {
        inArena = true;
        ServerQueue.PushToServer(new ServerCmdArenaOverview());
    }//UpdateArena

    public static void LeaveArena()
    {
        inArena = false;
    }//LeaveArena

    private static void ArenaOverviewCallback(BaseClientCmd command, Object parameter)
    {
        ClientCmdArenaOverviewResp response = (ClientCmdArenaOverviewResp)command;
        if (response.ErrorCode != (int)ErrorCode.NoError || !inArena)
        {
            return;
        }
        GameState.Player.DAO.rank = response.rank;

        List<MetaBattleUserDAO> users = new List<MetaBattleUserDAO>();
        if (response.arenaUsers != null)
        {
            users.AddRange(response.arenaUsers);
        }

        foreach (Planet planet in PlanetManager.Planets)
        {
            if (!planet.IsArenaPlanet)
            {
                continue;
            }
            int index = 0;
            foreach (HomeBase homeBase in planet.Homebases)
            {
                bool filled = index < users.Count;
                if (filled)
                {
                    homeBase.User.CopyFrom(users[index]);
                }
                homeBase.Icon.ShowIcon(filled);
                index++;
            }
        }
    }//ArenaOverviewCallback

}//class
