// The game server stand-in (not the real server): players in memory, one per device id, and one
// handler per ServerCmd that applies what the command asks and answers with its ClientCmd*.
using MongoDB.Bson;

namespace GameServer;

public class Player
{
    public BsonDocument User;  // the UserDAO scalars
    public List<BsonDocument> Buildings = new List<BsonDocument>(), Units = new List<BsonDocument>(),
        Crystals = new List<BsonDocument>(), Stacks = new List<BsonDocument>(), Achievements = new List<BsonDocument>();
    public string Password = "";
    internal int NextId = 100;
    public string Id => User["_id"].AsString;
}

public partial class Game
{
    readonly Dictionary<int, BsonDocument> buildingTpl, unitTpl, crystalTpl, lootTpl, achievementTpl, campaignTpl, trafoTpl;
    readonly Dictionary<string, double> values = new Dictionary<string, double>();
    readonly float[] resourceTiers;
    public readonly Dictionary<string, Player> Devices = new Dictionary<string, Player>();
    public readonly List<Player> Players = new List<Player>();
    readonly Dictionary<string, BsonDocument> battles = new Dictionary<string, BsonDocument>(); // BattleDAOs by battleRef
    public IReadOnlyDictionary<string, BsonDocument> Battles => battles;
    readonly Random random = new Random();

    // currency bit -> the building type that stores it
    static readonly Dictionary<int, int> storageType = new Dictionary<int, int> { { 2, 21 }, { 4, 20 }, { 8, 22 }, { 16, 1 } };
    static readonly (string key, int currency)[] costs = { ("cost_jewels", 1), ("cost_iron", 2), ("cost_banana", 4), ("cost_oxygen", 8), ("cost_energy", 16) };
    static readonly (string key, int currency)[] credits = { ("powerCore", 1), ("iron", 2), ("banana", 4), ("oxygen", 8), ("energy", 16) };

    // The start base (building id, template id, cell, fill level) of the tutorial's new player: the main reactor,
    // crystal reactor, hangar, carrier, shipyard, construction center and storages the client needs, plus the
    // exploration center and transformer that crystal mining and the transformer act through.
    static readonly int[,] startBase = {
        { 1, 101, 44, 500 }, { 2, 6001, 43, 0 }, { 3, 3101, 53, 0 }, { 4, 3201, 46, 0 }, { 5, 3001, 56, 0 }, { 6, 5001, 34, 0 },
        { 7, 2001, 35, 1000 }, { 8, 2101, 64, 1000 }, { 9, 2201, 65, 1000 }, { 13, 7001, 37, 0 }, { 14, 8201, 66, 0 } };
    // What a developed base adds: the Banana Greenhouse, Iron Mine and Oxygen Converter.
    static readonly int[,] producers = { { 10, 1001, 33, 400 }, { 11, 1101, 36, 400 }, { 12, 1201, 63, 400 } };
    // The first campaign opponent's base, which the tutorial's two Bats destroy in the battle's time: the main reactor
    // and the crystal reactor that every base holds.
    static readonly int[,] firstOpponentBase = { { 1, 101, 44, 500 }, { 2, 6001, 43, 0 } };
    bool developNewPlayers;
    readonly HashSet<string> paidReceipts = new HashSet<string>();

    // For tests: every player created from now on starts with a developed base, past the tutorial: the producers,
    // a Bat on the carrier and a unit in the hangar, two more red crystals and one more green (level 3), and the
    // tutorial's campaign fight won.
    public void DevelopNewPlayers() => developNewPlayers = true;

    // For tests: the store receipt is paid; the payment page credits its pack once. Every other receipt is unpaid.
    public void MarkPaid(string receipt) { lock (this) paidReceipts.Add(receipt); }

    // The packs the store sells (MobilePaymentSetupDAO): a pack's LocalId ends with its tier; it buys bonus x 16 power cores.
    static readonly BsonDocument[] paymentTiers = { Tier("tier1", 10, 10, 0.99), Tier("tier2", 50, 50, 4.99), Tier("tier3", 100, 120, 9.99) };

    static BsonDocument Tier(string tier, int basis, int bonus, double price) => new BsonDocument {
        { "tier", tier }, { "basis", basis }, { "bonus", bonus }, { "price", price }, { "action", 0 } };

    // The payment server's part: a store receipt for a pack credits its power cores to the user; returns the
    // ClientCmdPayment to push to the payer, or null.
    internal BsonDocument PayPack(long userId, string packId, string receipt, out Player payer)
    {
        payer = Players.Find(x => x.User["userId"].ToInt64() == userId);
        BsonDocument tier = paymentTiers.FirstOrDefault(t => packId.EndsWith(t["tier"].AsString));
        if (payer == null || tier == null || !paidReceipts.Remove(receipt)) return null;
        int payment = I(tier, "bonus") * 16;
        Give(payer, 1, payment, new HashSet<BsonDocument>());
        return new BsonDocument { { "meta", "ClientCmdPayment" }, { "id", 0 }, { "errorCode", -1 }, { "payment", payment }, { "total", payer.User["powerCore"] } };
    }

    public Game(BsonDocument statics)
    {
        Dictionary<int, BsonDocument> ById(string key) => statics[key].AsBsonArray.Select(v => v.AsBsonDocument).GroupBy(d => d["_id"].ToInt32()).ToDictionary(g => g.Key, g => g.Last());
        buildingTpl = ById("buildings");
        unitTpl = ById("units");
        crystalTpl = ById("crystals");
        lootTpl = ById("loots");
        achievementTpl = ById("achievements");
        campaignTpl = ById("campaigns");
        trafoTpl = ById("trafos");
        foreach (BsonValue v in statics["values"].AsBsonArray) values[v["key"].AsString] = v["value"].ToDouble();
        BsonValue tiers = statics["stringValues"].AsBsonArray.FirstOrDefault(v => v["key"] == "RESOURCE_TIERS");
        resourceTiers = (tiers?["value"].AsString ?? "1000,10000").Split(',').Select(t => float.Parse(t, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        InitHandlers();
    }

    double Value(string key, double fallback) => values.TryGetValue(key, out double v) ? v : fallback;
    static long NowMs => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    static int NowSec => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    static BsonValue Doc(BsonDocument d) => d == null ? BsonNull.Value : d;
    static BsonArray Arr(IEnumerable<BsonDocument> docs) => new BsonArray(docs);

    Player Create(string deviceId)
    {
        int n = Players.Count + 1;
        Player p = new Player();
        p.User = new BsonDocument {
            { "_id", "user" + n }, { "pid", n }, { "userId", (long)n }, { "name", "Monkey " + n }, { "level", 1 }, { "xp", 0 },
            { "powerCore", 2000 }, { "rank", n }, { "salt", 0 }, { "isRegistered", false }, { "campaignChapter", 1 },
            { "campaignChapterOpponent", 1 }, { "language", "en" }, { "trafo_end", BsonNull.Value }, { "device_ids", new BsonArray { deviceId } },
            { "crystal_mining_pos", 0 }, { "crystal_mining_quality_size", (int)Value("CRYSTAL_MINING_DEFAULT_AMOUNT", 3) } };
        p.Buildings = StartBuildings();
        p.Stacks.Add(Stack(11, 2));
        p.Stacks.Add(Stack(21, 1));
        if (developNewPlayers)
        {
            p.Buildings.AddRange(Buildings(producers));
            p.Units.Add(NewUnit(1, 101, 4, 0));
            p.Units.Add(NewUnit(2, 201, 3, 0));
            AddStack(p, 11, 2);
            AddStack(p, 21, 1);
            p.User["campaignChapterOpponent"] = 2;
        }
        p.User["level"] = Level(p);
        foreach (int a in achievementTpl.Keys)
            p.Achievements.Add(new BsonDocument { { "id", a }, { "achievement_ref", a }, { "current_value", 0 }, { "status", 0 },
                { "status_loot_1", 0 }, { "status_loot_2", 0 }, { "status_loot_3", 0 } });
        Players.Add(p);
        Devices[deviceId] = p;
        return p;
    }

    static List<BsonDocument> StartBuildings() => Buildings(startBase);

    static List<BsonDocument> Buildings(int[,] rows)
    {
        List<BsonDocument> list = new List<BsonDocument>();
        for (int i = 0; i < rows.GetLength(0); i++)
            list.Add(NewBuilding(rows[i, 0], rows[i, 1], rows[i, 2], rows[i, 3]));
        return list;
    }

    // The level User.CalculateLevel derives from the crystals: a crystal of level l counts 2^(l-1).
    int Level(Player p)
    {
        int Worth(BsonDocument k) => 1 << (I(crystalTpl[I(k, "crystal_ref")], "level") - 1);
        int value = p.Crystals.Sum(Worth) + p.Stacks.Sum(s => Worth(s) * I(s, "amount"));
        return (int)Math.Floor(Math.Sqrt(value / (float)Value("XP_TO_LEVEL_SCALE", 50))) + 1;
    }

    // What GameState.GetPremiumCost asks for an amount of a resource: its price a unit, falling by
    // RESOURCE_TIERS_FACTOR beyond each of RESOURCE_TIERS (in float, as the client reckons).
    int PremiumCost(string resource, int amount)
    {
        float value = 0, start = 0, slope = 1, factor = (float)Value("RESOURCE_TIERS_FACTOR", 0.5);
        foreach (float boundary in resourceTiers)
        {
            if (amount <= boundary) break;
            value += (boundary - start) * slope;
            start = boundary;
            slope *= factor;
        }
        return (int)Math.Ceiling((float)Value("JEWELS_TO_" + resource, 0.1) * (value + (amount - start) * slope));
    }

    static BsonDocument NewBuilding(int id, int tpl, int pos, int fill) => new BsonDocument {
        { "id", id }, { "building_ref", tpl }, { "build_status", 0 }, { "pos", pos }, { "fill_level", fill }, { "production_start", NowSec } };

    BsonDocument NewUnit(int id, int tpl, int building, int slot) => new BsonDocument {
        { "id", id }, { "unit_ref", tpl }, { "building_ref", building }, { "status", 0 }, { "create_timer", 0 }, { "slot_pos", slot },
        { "hitpoints", unitTpl[tpl]["hitpoints"].ToInt32() } };

    BsonDocument UserDao(Player p)
    {
        BsonDocument u = p.User.DeepClone().AsBsonDocument;
        u["serverTime"] = NowMs;
        u["buildings"] = Arr(p.Buildings);
        u["units"] = Arr(p.Units);
        u["assignedCrystals"] = Arr(p.Crystals);
        u["stackedCrystals"] = Arr(p.Stacks);
        u["achievements"] = Arr(p.Achievements);
        return u;
    }

    BsonDocument Tpl(BsonDocument building) => buildingTpl[building["building_ref"].ToInt32()];
    static int I(BsonDocument d, string key) => d[key].ToInt32();
    static BsonDocument Find(List<BsonDocument> list, int id) => list.Find(d => I(d, "id") == id);

    // Production since the last collection, as BuildingResourceTimer.TickCallback computes it: the template's rate per
    // hour times 1 + the slotted crystals' ResourceRate buff, plus until trafo_end the transformer's buff (its damage %,
    // as User.StartGlobalBuffs reads it), up to the capacity times 1 + the ResourceCapacity buff (BuildingView).
    void Produce(Player p)
    {
        BsonDocument trafo = p.Buildings.Find(b => I(Tpl(b), "type") == 82);
        float trafoBuff = trafo == null ? 0 : I(Tpl(trafo), "damage") * 0.01f;
        int boostEnd = p.User["trafo_end"].IsBsonNull ? 0 : (int)(p.User["trafo_end"].ToInt64() / 1000);
        foreach (BsonDocument b in p.Buildings)
        {
            BsonDocument t = Tpl(b);
            int start = I(b, "production_start"), elapsed = NowSec - start, boosted = Math.Clamp(boostEnd - start, 0, elapsed);
            float rate = (float)t["production_rate"].ToDouble();
            int grown = (int)((rate * (1 + CrystalBuff(p, b, 3)) * elapsed + rate * trafoBuff * boosted) / 3600);
            if (grown <= 0) continue;
            b["fill_level"] = Math.Min((int)(I(t, "capacity") + I(t, "capacity") * CrystalBuff(p, b, 4)), I(b, "fill_level") + grown);
            b["production_start"] = NowSec;
        }
    }

    static readonly string[] colours = { "", "red", "green", "blue" };

    // The building's buff of a crystal effect (Building.CalculateCrystalBuffs): each crystal slotted into it whose
    // colour has that effect in the building's template adds its level times the colour's percent per level.
    float CrystalBuff(Player p, BsonDocument b, int effect)
    {
        BsonDocument t = Tpl(b);
        return p.Crystals.Where(k => I(k, "status") == 1 && I(k, "building_ref") == I(b, "id")).Select(k => crystalTpl[I(k, "crystal_ref")])
            .Where(k => I(t, "crystal_" + colours[I(k, "color")] + "_fx") == effect)
            .Sum(k => I(k, "level") * (I(t, "crystal_" + colours[I(k, "color")] + "_fx_percent_per_lvl") * 0.01f));
    }

    IEnumerable<BsonDocument> Storages(Player p, int currency) =>
        p.Buildings.Where(b => I(Tpl(b), "type") == storageType[currency] && I(b, "pos") >= 0);

    // Takes the amount of a currency from the player's storages (power cores from the user).
    void Pay(Player p, int currency, int amount, HashSet<BsonDocument> changed)
    {
        if (amount <= 0) return;
        if (currency == 1) { p.User["powerCore"] = I(p.User, "powerCore") - amount; return; }
        foreach (BsonDocument s in Storages(p, currency))
        {
            int take = Math.Min(amount, I(s, "fill_level"));
            if (take <= 0) continue;
            s["fill_level"] = I(s, "fill_level") - take;
            amount -= take;
            changed.Add(s);
        }
    }

    // Puts the amount of a currency into the player's storages, each up to its capacity.
    void Give(Player p, int currency, int amount, HashSet<BsonDocument> changed)
    {
        if (amount <= 0) return;
        if (currency == 1) { p.User["powerCore"] = I(p.User, "powerCore") + amount; return; }
        foreach (BsonDocument s in Storages(p, currency))
        {
            int put = Math.Min(amount, I(Tpl(s), "capacity") - I(s, "fill_level"));
            if (put <= 0) continue;
            s["fill_level"] = I(s, "fill_level") + put;
            amount -= put;
            changed.Add(s);
        }
    }

    void PayCosts(Player p, BsonDocument tpl, HashSet<BsonDocument> changed)
    {
        foreach (var (key, currency) in costs) Pay(p, currency, I(tpl, key), changed);
    }

    int CostOf(BsonDocument tpl, int currency) => I(tpl, costs.First(c => c.currency == currency).key);

    void GiveCredit(Player p, BsonValue credit, HashSet<BsonDocument> changed)
    {
        if (credit == null || credit.IsBsonNull) return;
        foreach (var (key, currency) in credits) Give(p, currency, I(credit.AsBsonDocument, key), changed);
    }

    void GiveCrystals(Player p, BsonValue crystalLoot)
    {
        if (crystalLoot == null || crystalLoot.IsBsonNull || crystalLoot["crystalStacks"].IsBsonNull) return;
        foreach (BsonValue s in crystalLoot["crystalStacks"].AsBsonArray) AddStack(p, I(s.AsBsonDocument, "crystal_ref"), I(s.AsBsonDocument, "amount"));
    }

    void AddStack(Player p, int crystalRef, int amount)
    {
        BsonDocument s = p.Stacks.Find(d => I(d, "crystal_ref") == crystalRef);
        if (s == null) p.Stacks.Add(new BsonDocument { { "crystal_ref", crystalRef }, { "amount", amount } });
        else s["amount"] = I(s, "amount") + amount;
    }

    bool TakeStack(Player p, int crystalRef, int amount)
    {
        BsonDocument s = p.Stacks.Find(d => I(d, "crystal_ref") == crystalRef);
        if (s == null || I(s, "amount") < amount) return false;
        s["amount"] = I(s, "amount") - amount;
        if (I(s, "amount") == 0) p.Stacks.Remove(s);
        return true;
    }

    static BsonDocument Stack(int crystalRef, int amount) => new BsonDocument { { "crystal_ref", crystalRef }, { "amount", amount } };

    static BsonDocument Credit(int iron, int banana, int oxygen, int energy, int powerCore) => new BsonDocument {
        { "iron", iron }, { "banana", banana }, { "oxygen", oxygen }, { "energy", energy }, { "powerCore", powerCore } };

    Player ById(string id) => Players.Find(x => x.Id == id);

    // The campaign opponent the player faces next (MetaBattleUserDAO), or null.
    BsonDocument CampaignOpponent(Player p)
    {
        if (!campaignTpl.TryGetValue(I(p.User, "campaignChapter"), out BsonDocument chapter)) return null;
        BsonArray opponents = chapter["opponents"].AsBsonArray;
        int k = I(p.User, "campaignChapterOpponent") - 1;
        return k >= 0 && k < opponents.Count ? opponents[k].AsBsonDocument : null;
    }

    BsonDocument CampaignOpponent(string id) => campaignTpl.Values.SelectMany(c => c["opponents"].AsBsonArray)
        .Select(o => o.AsBsonDocument).FirstOrDefault(o => o["id"].AsString == id);

    // What beating a player yields: a tenth of each of their stored resources.
    BsonDocument PlayerLoot(Player p)
    {
        int Tenth(int currency) => Storages(p, currency).Sum(s => I(s, "fill_level")) / 10;
        return new BsonDocument { { "creditLoot", Credit(Tenth(2), Tenth(4), Tenth(8), 0, 0) }, { "crystalLoot", BsonNull.Value } };
    }

    BsonDocument MetaUser(Player p, bool withLoot) => new BsonDocument {
        { "id", p.Id }, { "name", p.User["name"] }, { "level", p.User["level"] }, { "rank", p.User["rank"] },
        { "loot", withLoot ? PlayerLoot(p) : BsonNull.Value } };
}
