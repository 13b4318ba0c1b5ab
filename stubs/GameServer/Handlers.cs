// The game server stand-in (not the real server): the table of handlers, one per ServerCmd.
// Each reads what the client's ServerCmd*.Encode writes and fills what ClientCmd*.Decode reads
// (absent optional values as null).
using MongoDB.Bson;

namespace GameServer;

public partial class Game
{
    delegate void Handler(Connection c, Player p, BsonDocument cmd, BsonDocument resp);

    readonly Dictionary<string, (string resp, Handler handle)> handlers = new Dictionary<string, (string, Handler)>();

    void On(string cmd, Handler handle, string resp = null) => handlers["ServerCmd" + cmd] = (resp ?? "ClientCmd" + cmd + "Resp", handle);

    internal BsonDocument Handle(Connection c, BsonDocument cmd)
    {
        string meta = cmd["meta"].AsString;
        if (meta == "ServerCmdKeepAliveResp") return null;
        var h = handlers[meta];
        if (c.Player == null && meta != "ServerCmdLogin" && meta != "ServerCmdVersionCheck")
            return new BsonDocument { { "meta", "ClientCmdMessageException" }, { "id", (int)cmd["id"].ToInt64() }, { "errorCode", 1 },
                { "message", "Not logged in: " + meta } };
        BsonDocument resp = new BsonDocument { { "meta", h.resp }, { "id", (int)cmd["id"].ToInt64() }, { "errorCode", -1 } };
        if (c.Player != null) Produce(c.Player);
        h.handle(c, c.Player, cmd, resp);
        if (c.Player != null) c.Player.User["level"] = Level(c.Player);
        return resp;
    }

    static void Fail(BsonDocument resp, params string[] keys)
    {
        resp["errorCode"] = 1;
        foreach (string k in keys) resp[k] = BsonNull.Value;
    }

    void InitHandlers()
    {
        On("Login", (c, p, cmd, resp) =>
        {
            // the client logs in by its device id only
            string device = cmd["userDeviceId"].AsString;
            c.Player = p = Devices.GetValueOrDefault(device) ?? Create(device);
            Produce(p);
            resp["user"] = UserDao(p);
            resp["battles"] = Arr(battles.Values.Where(b => (b["attacker_id"] == p.Id || b["defender_id"] == p.Id) && !b["isCampaign"].AsBoolean && I(b, "battle_end") > 0).Reverse());
        });
        On("LogoutUrl", (c, p, cmd, resp) => resp["logoutUrl"] = "https://portal.example/logout", "ClientCmdLogoutUrl");
        On("MobilePaymentSetup", (c, p, cmd, resp) => resp["mpsList"] = new BsonArray(paymentTiers));
        On("VersionCheck", (c, p, cmd, resp) => resp["hashCheck"] = new BsonArray(cmd["fileNames"].AsBsonArray.Select(_ => false)));

        On("BuildingBuy", (c, p, cmd, resp) =>
        {
            BsonDocument b = NewBuilding(p.NextId++, I(cmd, "buildingRef"), I(cmd, "pos"), 0);
            HashSet<BsonDocument> changed = new HashSet<BsonDocument>();
            PayCosts(p, buildingTpl[I(cmd, "buildingRef")], changed);
            p.Buildings.Add(b);
            resp["building"] = b;
            resp["crystalLoot"] = BsonNull.Value;
            resp["buildings"] = Arr(changed);
        });
        On("BuildingUpgrade", (c, p, cmd, resp) =>
        {
            BsonDocument b = Find(p.Buildings, I(cmd, "buildingId"));
            int currency = I(cmd, "currency");
            if (b == null || !buildingTpl.TryGetValue(I(Tpl(b), "next_building_ref"), out BsonDocument next)) { Fail(resp, "building", "crystalLoot", "buildings"); return; }
            HashSet<BsonDocument> changed = new HashSet<BsonDocument>();
            Pay(p, currency, CostOf(next, currency), changed);
            if (currency == 16) { b["building_ref"] = next["_id"]; b["build_status"] = 0; }
            else b["build_status"] = I(b, "build_status") | currency;
            changed.Remove(b);
            resp["building"] = b;
            resp["crystalLoot"] = BsonNull.Value;
            resp["buildings"] = Arr(changed);
        });
        On("BuildingGrab", (c, p, cmd, resp) =>
        {
            BsonDocument b = Find(p.Buildings, I(cmd, "buildingRef"));
            if (b == null) { Fail(resp, "buildings"); return; }
            int amount = Math.Min(I(cmd, "amount"), I(b, "fill_level"));
            b["fill_level"] = I(b, "fill_level") - amount;
            HashSet<BsonDocument> changed = new HashSet<BsonDocument> { b };
            Give(p, I(Tpl(b), "capacity_type"), amount, changed);
            resp["buildings"] = Arr(changed);
        });
        On("BuildingMove", (c, p, cmd, resp) =>
        {
            BsonDocument b = Find(p.Buildings, I(cmd, "buildingId"));
            if (b == null) resp["errorCode"] = 1; else b["pos"] = cmd["pos"];
            resp["buildingId"] = cmd["buildingId"];
        });
        On("BuildingSwap", (c, p, cmd, resp) =>
        {
            BsonDocument src = Find(p.Buildings, I(cmd, "srcBuildingId")), dest = Find(p.Buildings, I(cmd, "destBuildingId"));
            if (src == null || dest == null) resp["errorCode"] = 1;
            else { BsonValue pos = src["pos"]; src["pos"] = dest["pos"]; dest["pos"] = pos; }
            resp["srcBuildingId"] = cmd["srcBuildingId"];
            resp["destBuildingId"] = cmd["destBuildingId"];
        });
        On("BuyResource", (c, p, cmd, resp) =>
        {
            int currency = I(cmd, "type"), amount = I(cmd, "amount");
            string name = currency switch { 2 => "IRON", 4 => "BANANA", 8 => "OXYGEN", _ => "ENERGY" };
            int cost = PremiumCost(name, amount);
            HashSet<BsonDocument> changed = new HashSet<BsonDocument>();
            Pay(p, 1, cost, changed);
            Give(p, currency, amount, changed);
            resp["cost"] = cost;
            resp["buildings"] = Arr(changed);
        });

        On("CrystalCombine", (c, p, cmd, resp) =>
        {
            int from = I(cmd, "crystal_ref");
            BsonDocument tpl = crystalTpl.GetValueOrDefault(from);
            BsonDocument next = tpl == null ? null : crystalTpl.Values.FirstOrDefault(t => I(t, "color") == I(tpl, "color") && I(t, "level") == I(tpl, "level") + 1);
            if (next == null || !TakeStack(p, from, 2)) { Fail(resp, "crystalStack", "buildings"); return; }
            AddStack(p, I(next, "_id"), 1);
            double l3 = Math.Pow(I(tpl, "level"), 3);
            int cost = (int)Value("CRYSTAL_ENERGY_COST", 20) * (int)Math.Ceiling((Value("CRYSTAL_FUSION_DSCALE", 805) * l3 + Value("CRYSTAL_FUSION_DBIAS", -780)) / (l3 + Value("CRYSTAL_FUSION_NBIAS", 4900)));
            HashSet<BsonDocument> changed = new HashSet<BsonDocument>();
            Pay(p, 16, cost, changed);
            resp["crystalStack"] = Stack(I(next, "_id"), 1);
            resp["buildings"] = Arr(changed);
        });
        On("CrystalMine", (c, p, cmd, resp) =>
        {
            if (I(p.User, "crystal_mining_pos") >= I(p.User, "crystal_mining_quality_size")) { Fail(resp, "crystalLoot"); return; }
            p.User["crystal_mining_pos"] = I(p.User, "crystal_mining_pos") + 1;
            BsonDocument[] firsts = crystalTpl.Values.Where(t => I(t, "level") == 1).ToArray();
            int found = I(firsts[random.Next(firsts.Length)], "_id");
            AddStack(p, found, 1);
            resp["crystalLoot"] = new BsonDocument { { "crystalStacks", new BsonArray { Stack(found, 1) } } };
        });
        On("CrystalMiningBuy", (c, p, cmd, resp) =>
        {
            Pay(p, 1, (int)Value("CYSTAL_MINING_BUY_POWERCORES", 100), new HashSet<BsonDocument>());
            p.User["crystal_mining_quality_size"] = I(p.User, "crystal_mining_quality_size") + (int)Value("CRYSTAL_MINING_DEFAULT_AMOUNT", 3);
            resp["crystalMiningQualitySize"] = p.User["crystal_mining_quality_size"];
        });
        On("CrystalSet", (c, p, cmd, resp) =>
        {
            int stackRef = I(cmd, "crystalRef"), id = I(cmd, "crystalId");
            BsonDocument crystal = id >= 0 ? Find(p.Crystals, id) : null;
            if (id >= 0 ? crystal == null : I(cmd, "status") == 1 && !TakeStack(p, stackRef, 1)) { Fail(resp, "crystal", "crystalStack"); return; }
            resp["crystal"] = BsonNull.Value;
            resp["crystalStack"] = BsonNull.Value;
            if (I(cmd, "status") == 1)
            {
                if (crystal == null) p.Crystals.Add(crystal = new BsonDocument { { "id", p.NextId++ }, { "crystal_ref", stackRef } });
                crystal["unit_ref"] = cmd["unit_ref"];
                crystal["building_ref"] = cmd["building_ref"];
                crystal["status"] = 1;
                crystal["slot_pos"] = cmd["slot_pos"];
                resp["crystal"] = crystal;
                return;
            }
            if (crystal != null) { p.Crystals.Remove(crystal); stackRef = I(crystal, "crystal_ref"); AddStack(p, stackRef, 1); }
            resp["crystalStack"] = Stack(stackRef, 1);
        });

        On("UnitBuy", (c, p, cmd, resp) =>
        {
            BsonDocument u = NewUnit(p.NextId++, I(cmd, "unitRef"), I(cmd, "buildingRef"), I(cmd, "slotPos"));
            HashSet<BsonDocument> changed = new HashSet<BsonDocument>();
            PayCosts(p, unitTpl[I(cmd, "unitRef")], changed);
            p.Units.Add(u);
            resp["unit"] = u;
            resp["crystalLoot"] = BsonNull.Value;
            resp["buildings"] = Arr(changed);
        });
        On("UnitSet", (c, p, cmd, resp) =>
        {
            BsonDocument u = Find(p.Units, I(cmd, "unitId"));
            if (u == null) { Fail(resp, "unit"); return; }
            u["building_ref"] = cmd["buildingId"];
            u["slot_pos"] = cmd["slotId"];
            resp["unit"] = u;
        });
        On("UnitUpgrade", (c, p, cmd, resp) =>
        {
            BsonDocument u = Find(p.Units, I(cmd, "unitId"));
            int currency = I(cmd, "currency");
            if (u == null || !unitTpl.TryGetValue(I(unitTpl[I(u, "unit_ref")], "next_unit_ref"), out BsonDocument next)) { Fail(resp, "unit", "crystalLoot", "buildings"); return; }
            HashSet<BsonDocument> changed = new HashSet<BsonDocument>();
            Pay(p, currency, CostOf(next, currency), changed);
            if (currency == 16) { u["unit_ref"] = next["_id"]; u["status"] = 0; u["hitpoints"] = next["hitpoints"]; }
            else u["status"] = I(u, "status") | currency;
            resp["unit"] = u;
            resp["crystalLoot"] = BsonNull.Value;
            resp["buildings"] = Arr(changed);
        });
        On("UnitRepair", (c, p, cmd, resp) =>
        {
            BsonDocument u = Find(p.Units, I(cmd, "unitId"));
            if (u == null) { Fail(resp, "unit", "buildings"); return; }
            HashSet<BsonDocument> changed = new HashSet<BsonDocument>();
            Pay(p, 16, (int)(Value("UNIT_REPAIRCOST_PER_HP", 100) * Repair(u)), changed);
            resp["unit"] = u;
            resp["buildings"] = Arr(changed);
        });
        On("UnitRepairAll", (c, p, cmd, resp) =>
        {
            List<BsonDocument> units = cmd["unitIds"].AsBsonArray.Select(v => Find(p.Units, v.ToInt32())).Where(u => u != null).ToList();
            int cost = (int)Math.Ceiling(Value("UNIT_REPAIRALLCOST_PER_HP", 1) * units.Sum(Repair));
            Pay(p, 1, cost, new HashSet<BsonDocument>());
            resp["credit"] = Credit(0, 0, 0, 0, cost);
            resp["units"] = Arr(units);
        });
        On("UnitDestroy", (c, p, cmd, resp) =>
        {
            BsonDocument u = Find(p.Units, I(cmd, "unitId"));
            if (u == null) { Fail(resp, "credit", "buildings", "crystalStacks"); return; }
            p.Units.Remove(u);
            List<BsonDocument> freed = p.Crystals.Where(k => I(k, "unit_ref") == I(u, "id")).ToList();
            foreach (BsonDocument k in freed) { p.Crystals.Remove(k); AddStack(p, I(k, "crystal_ref"), 1); }
            // the refund the trash popup shows: half the unit's iron, banana and oxygen
            BsonDocument tpl = unitTpl[I(u, "unit_ref")];
            BsonDocument credit = Credit(I(tpl, "cost_iron") / 2, I(tpl, "cost_banana") / 2, I(tpl, "cost_oxygen") / 2, 0, 0);
            HashSet<BsonDocument> changed = new HashSet<BsonDocument>();
            GiveCredit(p, credit, changed);
            resp["credit"] = credit;
            resp["buildings"] = Arr(changed);
            resp["crystalStacks"] = Arr(freed.Select(k => Stack(I(k, "crystal_ref"), 1)));
        });
        On("TrafoBuy", (c, p, cmd, resp) =>
        {
            if (!trafoTpl.TryGetValue(I(cmd, "trafoRef"), out BsonDocument t)) { Fail(resp, "trafo_end"); return; }
            Pay(p, 1, I(t, "cost"), new HashSet<BsonDocument>());
            p.User["trafo_end"] = NowMs + I(t, "duration") * 1000L;
            resp["trafo_end"] = p.User["trafo_end"];
        });
        On("AchievementLootGrab", (c, p, cmd, resp) =>
        {
            int star = I(cmd, "loot");
            BsonDocument st = p.Achievements.Find(a => I(a, "achievement_ref") == I(cmd, "achievementRef"));
            resp["status"] = Doc(st);
            resp["powerCore"] = 0;
            if (st == null || star < 1 || star > 3 || I(st, "status_loot_" + star) != 1) { Fail(resp, "buildings", "crystalLoot"); return; }
            st["status_loot_" + star] = 2;
            BsonDocument loot = lootTpl[I(achievementTpl[I(st, "achievement_ref")], "star_" + star + "_loot_ref")];
            HashSet<BsonDocument> changed = new HashSet<BsonDocument>();
            GiveCredit(p, loot["creditLoot"], changed);
            GiveCrystals(p, loot["crystalLoot"]);
            resp["buildings"] = Arr(changed);
            resp["crystalLoot"] = loot["crystalLoot"];
            resp["powerCore"] = loot["creditLoot"].IsBsonNull ? 0 : loot["creditLoot"]["powerCore"];
        });

        On("Leaderboard", (c, p, cmd, resp) =>
        {
            int size = Math.Max(1, (int)Value("LEADERBOARD_PAGE_SIZE", 20));
            List<Player> ranked = Players.OrderBy(x => I(x.User, "rank")).ToList();
            int total = (ranked.Count + size - 1) / size, page = I(cmd, "page");
            if (page < 0) page = ranked.IndexOf(p) / size;
            page = Math.Clamp(page, 0, total - 1);
            resp["totalPages"] = total;
            resp["page"] = page;
            resp["items"] = Arr(ranked.Skip(page * size).Take(size).Select(x => new BsonDocument {
                { "_id", x.Id }, { "name", x.User["name"] }, { "rank", x.User["rank"] }, { "level", x.User["level"] } }));
        });
        On("ArenaOverview", (c, p, cmd, resp) =>
        {
            resp["rank"] = p.User["rank"];
            resp["arenaUsers"] = Arr(Players.Where(x => x != p).Select(x => MetaUser(x, true)));
            resp["topUsers"] = Arr(Players.OrderBy(x => I(x.User, "rank")).Take(10).Select(x => MetaUser(x, false)));
        });
        // A campaign opponent's base: a developed start base defended by a turret; the first one's is smaller.
        On("UserVisit", (c, p, cmd, resp) =>
        {
            string id = cmd["userId"].AsString;
            Player other = ById(id);
            BsonDocument camp = other == null ? CampaignOpponent(id) : null;
            if (other == null && camp == null) { Fail(resp, "battleUser"); return; }
            resp["battleUser"] = other != null
                ? new BsonDocument { { "id", other.Id }, { "name", other.User["name"] }, { "level", other.User["level"] }, { "rank", other.User["rank"] },
                    { "loot", PlayerLoot(other) }, { "buildings", Arr(other.Buildings) }, { "crystals", Arr(other.Crystals.Where(k => I(k, "building_ref") >= 0)) } }
                : new BsonDocument { { "id", id }, { "name", camp["name"] }, { "level", camp["level"] }, { "rank", camp["rank"] },
                    { "loot", camp.GetValue("loot", BsonNull.Value) }, { "buildings", Arr(id == campaignTpl[1]["opponents"][0]["id"].AsString ? Buildings(firstOpponentBase)
                        : StartBuildings().Concat(Buildings(producers)).Append(NewBuilding(15, 4101, 47, 0))) }, { "crystals", new BsonArray() } };
        });

        On("BattleStart", (c, p, cmd, resp) =>
        {
            string opponentId = cmd["opponentId"].AsString;
            Player other = opponentId == "" ? null : ById(opponentId);
            BsonDocument camp = opponentId == "" ? CampaignOpponent(p) : CampaignOpponent(opponentId);
            string battleRef = "battle" + (battles.Count + 1);
            int seed = random.Next();
            BsonDocument d = other != null ? MetaUser(other, true) : camp ?? new BsonDocument { { "id", opponentId }, { "name", "" }, { "level", 1 }, { "rank", 0 }, { "loot", BsonNull.Value } };
            battles[battleRef] = new BsonDocument {
                { "_id", battleRef }, { "attacker_id", p.Id }, { "attacker_name", p.User["name"] }, { "attacker_level", p.User["level"] }, { "attacker_rank", p.User["rank"] },
                { "defender_id", d["id"] }, { "defender_name", d["name"] }, { "defender_level", d["level"] }, { "defender_rank", d["rank"] },
                { "seed", seed }, { "winner_ref", "" }, { "loser_ref", "" }, { "battle_start", NowSec }, { "battle_end", 0 }, { "announce_status", 0 },
                { "isCampaign", other == null }, { "loot", d.GetValue("loot", BsonNull.Value) }, { "replay_building_table", new BsonArray() },
                { "replay_offensive_unit_table", new BsonArray() }, { "replay_event_data", new BsonBinaryData(Array.Empty<byte>()) } };
            resp["battleRef"] = battleRef;
            resp["seed"] = seed;
        });
        On("BattleUpdate", (c, p, cmd, resp) =>
        {
            BsonArray pairs = cmd["units"].AsBsonArray;
            for (int i = 0; i + 1 < pairs.Count; i += 2)
            {
                BsonDocument u = Find(p.Units, pairs[i].ToInt32());
                if (u != null) u["hitpoints"] = pairs[i + 1].ToInt32();
            }
        });
        On("BattleEnd", (c, p, cmd, resp) =>
        {
            string battleRef = cmd["battleRef"].AsString;
            resp["battleRef"] = battleRef;
            if (!battles.TryGetValue(battleRef, out BsonDocument b) || b["attacker_id"] != p.Id) { Fail(resp, "loot", "buildings"); return; }
            b["winner_ref"] = cmd["winner_ref"];
            b["loser_ref"] = cmd["loser_ref"];
            b["battle_end"] = NowSec;
            b["replay_building_table"] = cmd["replay_building_table"];
            b["replay_offensive_unit_table"] = cmd["replay_offensive_unit_table"];
            b["replay_event_data"] = cmd["replay_event_data"].IsBsonBinaryData ? cmd["replay_event_data"] : new BsonBinaryData(Array.Empty<byte>());
            resp["loot"] = BsonNull.Value;
            resp["buildings"] = BsonNull.Value;
            // A battle between players reaches both of them as a ClientCmdBattleReplayUpdate.
            if (!b["isCampaign"].AsBoolean)
                foreach (BsonValue id in new[] { b["attacker_id"], b["defender_id"] })
                    c.Server.Push(id.AsString, new BsonDocument { { "meta", "ClientCmdBattleReplayUpdate" }, { "id", 0 }, { "errorCode", -1 }, { "battles", new BsonArray { b } } });
            if (cmd["winner_ref"] != p.Id) return;
            HashSet<BsonDocument> changed = new HashSet<BsonDocument>();
            BsonValue loot = b["loot"];
            if (!loot.IsBsonNull) { GiveCredit(p, loot["creditLoot"], changed); GiveCrystals(p, loot["crystalLoot"]); }
            // the loot leaves a beaten player's storages; a beaten better-ranked player swaps ranks with the winner
            Player defender = b["isCampaign"].AsBoolean || loot.IsBsonNull ? null : ById(b["defender_id"].AsString);
            if (defender != null)
            {
                foreach (var (key, currency) in credits) Pay(defender, currency, I(loot["creditLoot"].AsBsonDocument, key), new HashSet<BsonDocument>());
                if (I(defender.User, "rank") < I(p.User, "rank")) (defender.User["rank"], p.User["rank"]) = (p.User["rank"], defender.User["rank"]);
            }
            if (b["isCampaign"].AsBoolean && CampaignOpponent(p)?["id"] == b["defender_id"])
            {
                int next = I(p.User, "campaignChapterOpponent") + 1;
                if (next > campaignTpl[I(p.User, "campaignChapter")]["opponents"].AsBsonArray.Count)
                {
                    p.User["campaignChapter"] = campaignTpl[I(p.User, "campaignChapter")]["follower"];
                    next = 1;
                }
                p.User["campaignChapterOpponent"] = next;
            }
            foreach (BsonDocument st in p.Achievements.Where(a => achievementTpl[I(a, "achievement_ref")]["type"] == "battle"))
            {
                BsonDocument a = achievementTpl[I(st, "achievement_ref")];
                st["current_value"] = I(st, "current_value") + 1;
                for (int star = 1; star <= 3; star++)
                    if (I(st, "status_loot_" + star) == 0 && I(st, "current_value") >= I(a, "star_value_" + star)) st["status_loot_" + star] = 1;
                c.Send(new BsonDocument { { "meta", "ClientCmdAchievementStatusUpdate" }, { "id", 0 }, { "errorCode", -1 }, { "status", st } });
            }
            resp["loot"] = loot.IsBsonNull ? new BsonDocument { { "creditLoot", Credit(0, 0, 0, 0, 0) }, { "crystalLoot", BsonNull.Value } } : loot;
            resp["buildings"] = Arr(changed);
        });
        On("BattleReplay", (c, p, cmd, resp) =>
        {
            if (battles.TryGetValue(cmd["battleRef"].AsString, out BsonDocument b)) resp["battle"] = b;
            else Fail(resp, "battle");
        });

        On("RegisterMobile", (c, p, cmd, resp) =>
        {
            string name = cmd["userName"].AsString, password = cmd["password"].AsString;
            Player named = Players.Find(x => x.User["name"].AsString == name);
            resp["userName"] = name;
            resp["loginReq"] = false;
            if (cmd["isLogin"].ToBoolean())
            {
                if (named == null || named.Password != password) { resp["errorCode"] = 1; return; }
                Devices[cmd["deviceId"].AsString] = named;
                resp["loginReq"] = true;
                return;
            }
            if (named != null && named != p) { resp["errorCode"] = 1; return; }
            p.User["name"] = name;
            p.User["isRegistered"] = true;
            p.Password = password;
        });
        On("UserNameChange", (c, p, cmd, resp) =>
        {
            string name = cmd["username"].AsString;
            if (Players.Exists(x => x != p && x.User["name"].AsString == name)) resp["errorCode"] = 1;
            else p.User["name"] = name;
        });
        On("UserPasswordChange", (c, p, cmd, resp) => p.Password = cmd["password"].AsString);
        Handler portal = (c, p, cmd, resp) => { resp["portalId"] = p.User["pid"]; resp["username"] = p.User["name"]; resp["loginRequired"] = false; };
        On("PortalLoginMobile", portal);
        On("PortalRegisterMobile", portal);
    }

    // Restores the unit's hull to its template's; returns the hit points added.
    int Repair(BsonDocument u)
    {
        int full = I(unitTpl[I(u, "unit_ref")], "hitpoints"), missing = Math.Max(0, full - I(u, "hitpoints"));
        u["hitpoints"] = full;
        return missing;
    }
}
