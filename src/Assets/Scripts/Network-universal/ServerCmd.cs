/*
 * Builds client-to-server command messages as BSON documents. Each concrete class keeps its
 * arguments in public fields, which are set through a constructor or directly. Its Encode copies
 * those fields into a fresh BSONObject, one key per field. Every Encode also writes a "meta" key
 * with the runtime class name and an "id" key with the value given through SetID, widened to long.
 * The expected order is construct, call SetID, then Encode; if SetID is skipped, the id is sent as
 * 0.
 */
using System;
using Kernys.Bson;
using UnityEngine;
using System.Collections.ObjectModel;

/// <summary>
/// Root of every command: holds the numeric id that all subclasses write into their encoded
/// message, and requires each subclass to produce its own BSON form.
/// </summary>
public abstract class BaseServerCmd
{
    #region Properties
    public uint ID { get { return id; } }
    #endregion

    #region Fields
    /// <summary>
    /// Stays 0 until SetID is called, and Encode sends whatever value is here at the time it runs.
    /// </summary>
    protected uint id = 0;
    #endregion

    #region Constructors
    #endregion

    #region Methods
    /// <summary>
    /// Replaces any earlier id without checks, so calling it twice keeps only the last counter and
    /// duplicate values are passed through unchanged.
    /// </summary>
    public void SetID(uint counter) { id = counter; }

    /// <summary>
    /// Implementations build a new BSONObject on each call rather than caching one, so fields
    /// changed after one Encode show up in the next.
    /// </summary>
    public abstract BSONObject Encode();
    #endregion
}
public sealed class ServerCmdAchievementLootGrab : BaseServerCmd
{
    #region Fields
    public int achievementRef;
    public int loot;
    #endregion

    #region Constructors
    public ServerCmdAchievementLootGrab(int achievementRef, int loot)
    {
        this.achievementRef = achievementRef;
        this.loot = loot;
    }
    #endregion

    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        // GetType().Name yields the runtime class name without namespace, here
        // "ServerCmdAchievementLootGrab", so renaming a class changes the value sent under "meta".
        obj["meta"] = GetType().Name;
        // The cast to long keeps the full uint range: an id of 4294967295 stays 4294967295,
        // whereas a cast to int would wrap it to -1.
        obj["id"] = (long)this.id;
        obj["achievementRef"] = achievementRef;
        obj["loot"] = loot;
        return obj;
    }
    #endregion
}
public sealed class ServerCmdArenaOverview : BaseServerCmd
{
    #region Constructors
    /// <summary>
    /// Carries no arguments, so the encoded message holds only the "meta" and "id" keys.
    /// </summary>
    public ServerCmdArenaOverview() { }
    #endregion
    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        // Same pattern as every command: meta first, then the widened id.
        obj["meta"] = GetType().Name;
        obj["id"] = (long)this.id;
        return obj;
    }
    #endregion
}
public sealed class ServerCmdBattleEnd : BaseServerCmd
{
    #region Fields
    public string battleRef;
    public Collection<int> replay_building_table;
    public Collection<int> replay_building_status_table;
    public Collection<int> replay_offensive_unit_table;
    public Byte[] replay_event_data;
    public string winner_ref;
    public string loser_ref;
    #endregion

    #region Constructors
    /// <summary>
    /// Stores the caller's collections and byte array by reference, so changes the caller makes
    /// before Encode runs are included in the message.
    /// </summary>
    public ServerCmdBattleEnd(string battleRef, Collection<int> replay_building_table, Collection<int> replay_offensive_unit_table, Byte[] replay_event_data, string winner_ref, string loser_ref)
    {
        this.battleRef = battleRef;
        this.replay_building_table = replay_building_table;
        this.replay_offensive_unit_table = replay_offensive_unit_table;
        this.replay_event_data = replay_event_data;
        this.winner_ref = winner_ref;
        this.loser_ref = loser_ref;
    }
    #endregion
    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["meta"] = GetType().Name;
        obj["id"] = (long)this.id;
        obj["battleRef"] = battleRef;
        // Each int is wrapped in its own BSONValue and appended in enumeration order; a null
        // collection makes the foreach throw NullReferenceException.
        BSONArray arr = new BSONArray();
        foreach (int building in replay_building_table)
        {
            arr.Add(new BSONValue(building));
        }
        obj["replay_building_table"] = arr;
        // A new array is created for the second list, so the two keys hold separate arrays and the
        // unit values do not get appended after the building values.
        arr = new BSONArray();
        foreach (int unit in replay_offensive_unit_table)
        {
            arr.Add(new BSONValue(unit));
        }
        obj["replay_offensive_unit_table"] = arr;
        // The byte array is assigned as one value under its key rather than being expanded element
        // by element like the int tables.
        obj["replay_event_data"] = replay_event_data;
        // Both ref strings are written even when null, and what a null becomes is left to the BSON
        // library.
        obj["winner_ref"] = winner_ref;
        obj["loser_ref"] = loser_ref;
        return obj;
    }
    #endregion
}
public sealed class ServerCmdBattleReplay : BaseServerCmd
{
    #region Fields
    public string battleRef;
    #endregion

    #region Constructors
    public ServerCmdBattleReplay(string battleRef)
    {
        this.battleRef = battleRef;
    }
    #endregion
    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["meta"] = GetType().Name;
        obj["id"] = (long)this.id;
        // The only argument is the battle reference, so the message is meta, id and battleRef.
        obj["battleRef"] = battleRef;
        return obj;
    }
    #endregion
}
public sealed class ServerCmdBattleStart : BaseServerCmd
{
    #region Fields
    public string opponentId;
    #endregion

    #region Constructors
    public ServerCmdBattleStart(string opponentId)
    {
        this.opponentId = opponentId;
    }
    #endregion
    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["meta"] = GetType().Name;
        obj["id"] = (long)this.id;
        // The opponent is sent as a string key, unlike the int references used by the building and
        // unit commands.
        obj["opponentId"] = opponentId;
        return obj;
    }
    #endregion
}
public sealed class ServerCmdBattleUpdate : BaseServerCmd
{
    #region Fields
    public string battleRef;
    public Collection<int> units;
    #endregion

    #region Constructors
    public ServerCmdBattleUpdate(string battleRef, Collection<int> units)
    {
        this.battleRef = battleRef;
        this.units = units;
    }
    #endregion
    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["meta"] = GetType().Name;
        obj["id"] = (long)this.id;
        obj["battleRef"] = battleRef;
        // Units are copied into a BSONArray in collection order, for example units {3, 7} becomes
        // a two-element array [3, 7].
        BSONArray arr = new BSONArray();
        foreach (int unit in units)
        {
            arr.Add(new BSONValue(unit));
        }
        obj["units"] = arr;
        return obj;
    }
    #endregion
}
public sealed class ServerCmdBuildingBuy : BaseServerCmd
{
    #region Fields
    public int buildingRef;
    public int pos;
    #endregion

    #region Constructors
    public ServerCmdBuildingBuy(int buildingRef, int pos)
    {
        this.buildingRef = buildingRef;
        this.pos = pos;
    }
    #endregion

    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["meta"] = GetType().Name;
        obj["id"] = (long)this.id;
        // Sends the catalogue reference and the position as plain ints; no range check is made
        // here.
        obj["buildingRef"] = buildingRef;
        obj["pos"] = pos;
        return obj;
    }
    #endregion
}
public sealed class ServerCmdBuildingGrab : BaseServerCmd
{
    #region Fields
    public int buildingRef;
    public int amount;
    #endregion

    #region Constructors
    public ServerCmdBuildingGrab(int buildingRef, int amount)
    {
        this.buildingRef = buildingRef;
        this.amount = amount;
    }
    #endregion

    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["meta"] = GetType().Name;
        obj["id"] = (long)this.id;
        // The amount is sent as given, including zero or negative values.
        obj["buildingRef"] = buildingRef;
        obj["amount"] = amount;
        return obj;
    }
    #endregion
}
public sealed class ServerCmdBuildingMove : BaseServerCmd
{
    #region Fields
    public int buildingId;
    public int pos;
    #endregion

    #region Constructors
    public ServerCmdBuildingMove(int buildingId, int pos)
    {
        this.buildingId = buildingId;
        this.pos = pos;
    }
    #endregion

    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["meta"] = GetType().Name;
        obj["id"] = (long)this.id;
        // Identifies the building by buildingId, not the buildingRef used by the buy and grab
        // commands.
        obj["buildingId"] = buildingId;
        obj["pos"] = pos;
        return obj;
    }
    #endregion
}
public sealed class ServerCmdBuildingSwap : BaseServerCmd
{
    #region Fields
    public int srcBuildingId;
    public int destBuildingId;
    #endregion
    
    #region Constructors
    public ServerCmdBuildingSwap(int srcBuildingId, int destBuildingId)
    {
        this.srcBuildingId = srcBuildingId;
        this.destBuildingId = destBuildingId;
    }
    #endregion
    
    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["meta"] = GetType().Name;
        obj["id"] = (long)this.id;
        // Both ids go out as separate keys; nothing here requires them to differ.
        obj["srcBuildingId"] = srcBuildingId;
        obj["destBuildingId"] = destBuildingId;
        return obj;
    }
    #endregion
}
public sealed class ServerCmdBuildingUpgrade : BaseServerCmd
{
    #region Fields
    public int buildingId;
    public int currency;
    #endregion

    #region Constructors
    public ServerCmdBuildingUpgrade(int buildingId, int currency)
    {
        this.buildingId = buildingId;
        this.currency = currency;
    }
    #endregion

    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["meta"] = GetType().Name;
        obj["id"] = (long)this.id;
        // Pairs the building id with a currency value, both sent as plain ints.
        obj["buildingId"] = buildingId;
        obj["currency"] = currency;
        return obj;
    }
    #endregion
}
public class ServerCmdBuyResource : BaseServerCmd
{
    #region Constructors
    /// <summary>
    /// Sets both fields; the parameterless overload below leaves them at 0.
    /// </summary>
    public ServerCmdBuyResource(int type, int amount)
    {
        this.type = type;
        this.amount = amount;
    }

    /// <summary>
    /// Allows building the command first and filling type and amount later, before Encode is
    /// called.
    /// </summary>
    public ServerCmdBuyResource() { }
    #endregion

    #region Fields
    /// <summary>
    /// Declared after the constructors, which C# allows; field initialization does not depend on
    /// where the fields are declared.
    /// </summary>
    public int type;
    public int amount;
    #endregion

    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["meta"] = GetType().Name;
        obj["id"] = (long)this.id;
        obj["type"] = type;
        obj["amount"] = amount;
        return obj;
    }
    #endregion
}
public class ServerCmdCrystalCombine : BaseServerCmd
{
    #region Fields
    public int crystal_ref;
    #endregion

    #region Constructors
    public ServerCmdCrystalCombine() { }

    /// <summary>
    /// The parameterless overload above leaves crystal_ref at 0, which Encode sends as is.
    /// </summary>
    public ServerCmdCrystalCombine(int crystal_ref)
    {
        this.crystal_ref = crystal_ref;
    }
    #endregion

    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["meta"] = GetType().Name;
        obj["id"] = (long)this.id;
        obj["crystal_ref"] = crystal_ref;
        return obj;
    }
    #endregion
}
public class ServerCmdCrystalMine : BaseServerCmd
{
    #region Constructors
    public ServerCmdCrystalMine() { }
    #endregion

    #region Methods
    /// <summary>
    /// Carries no arguments beyond meta and id.
    /// </summary>
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["meta"] = GetType().Name;
        obj["id"] = (long)this.id;
        return obj;
    }
    #endregion
}
public class ServerCmdCrystalMiningBuy : BaseServerCmd
{
    #region Constructors
    public ServerCmdCrystalMiningBuy() { }
    #endregion

    #region Methods
    /// <summary>
    /// Carries no arguments beyond meta and id.
    /// </summary>
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["meta"] = GetType().Name;
        obj["id"] = (long)this.id;
        return obj;
    }
    #endregion
}
public class ServerCmdCrystalSet : BaseServerCmd
{
    #region Fields
    public int crystalRef;
    public int crystalId;
    public int unit_ref;
    public int building_ref;
    public int slot_pos;
    public int status;
    #endregion

    #region Constructors
    /// <summary>
    /// Leaves all six fields at 0 until they are assigned directly.
    /// </summary>
    public ServerCmdCrystalSet() { }

    public ServerCmdCrystalSet(int crystalRef, int crystalId, int unit_ref, int building_ref, int slot_pos, int status)
    {
        this.crystalRef = crystalRef;
        this.crystalId = crystalId;
        this.unit_ref = unit_ref;
        this.building_ref = building_ref;
        this.slot_pos = slot_pos;
        this.status = status;
    }
    #endregion

    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["meta"] = GetType().Name;
        obj["id"] = (long)this.id;
        // The six fields are written under keys that mix camelCase and snake_case, and the key
        // strings must match exactly what the server reads.
        obj["crystalRef"] = crystalRef;
        obj["crystalId"] = crystalId;
        obj["unit_ref"] = unit_ref;
        obj["building_ref"] = building_ref;
        obj["slot_pos"] = slot_pos;
        obj["status"] = status;
        return obj;
    }
    #endregion
}
public sealed class ServerCmdKeepAliveResp : BaseServerCmd
{
    #region Fields
    /// <summary>
    /// An int, unlike the uint id, so a uint id above int.MaxValue would have to be converted
    /// before it can be stored here.
    /// </summary>
    public int respCmdId;
    #endregion

    #region Constructors
    public ServerCmdKeepAliveResp(int respCmdId)
    {
        this.respCmdId = respCmdId;
    }
    #endregion

    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["meta"] = GetType().Name;
        obj["id"] = (long)this.id;
        // The value echoes the id of the command this message answers, while "id" carries this
        // message's own counter.
        obj["respCmdId"] = respCmdId;
        return obj;
    }
    #endregion
}
public sealed class ServerCmdLeaderboard : BaseServerCmd
{
    #region Fields
    /// <summary>
    /// The -1 initializer runs before the constructor body, and the only constructor then replaces
    /// it with the caller's page.
    /// </summary>
    public int page = -1;
    #endregion

    #region Constructors
    public ServerCmdLeaderboard(int page) 
    {
        this.page = page;
    }
    #endregion

    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["meta"] = GetType().Name;
        obj["id"] = (long)this.id;
        obj["page"] = page;
        return obj;
    }

    #endregion

}
public sealed class ServerCmdLogin : BaseServerCmd
{
    #region Types
    /// <summary>
    /// Chooses which login field a constructor fills; PortalID goes with the int constructor, and
    /// the other three go with the string one.
    /// </summary>
    public enum Type
    {
        UserID = 0,
        PortalID = 1,
        UserName = 2,
        DeviceID = 3
    }
    #endregion

    #region Fields
    /// <summary>
    /// The initial values mark fields the chosen constructor did not set, so an unused string field
    /// is sent as "" and an unused userPid as -1.
    /// </summary>
    public string userId = String.Empty;
    public int userPid = -1;
    public string userName = String.Empty;
    public string userDeviceId = String.Empty;
    #endregion

    #region Constructors
    /// <summary>
    /// Only PortalID is handled here; any other type logs an error and leaves all four fields at
    /// their initial values, for example new ServerCmdLogin(5, Type.UserID) encodes userPid -1 and
    /// three empty strings.
    /// </summary>
    public ServerCmdLogin(int value, ServerCmdLogin.Type type)
    {
        switch (type)
        {
            case Type.PortalID:
                this.userPid = value;
                break;
            default:
                Debug.LogError("Wrong constructor for requested type! Use the other one.");
                break;
        }
    }

    /// <summary>
    /// Accepts UserID, UserName or DeviceID; passing PortalID hits the default branch, logs an
    /// error and sets nothing.
    /// </summary>
    public ServerCmdLogin(string stringID, Type type)
    {
        switch (type)
        {
            case Type.UserID:
                this.userId = stringID;
                break;
            case Type.UserName:
                this.userName = stringID;
                break;
            case Type.DeviceID:
                this.userDeviceId = stringID;
                break;
            default:
                Debug.LogError("Wrong constructor for requested type! Use the other one.");
                break;
        }
    }
    #endregion

    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["meta"] = GetType().Name;
        obj["id"] = (long)this.id;
        // All four login fields are always written whatever type was chosen, so a UserName login
        // also sends userId "", userPid -1 and userDeviceId "".
        obj["userId"] = userId;
        obj["userPid"] = userPid;
        obj["userName"] = userName;
        obj["userDeviceId"] = userDeviceId;
        return obj;
    }
    #endregion
}
public sealed class ServerCmdLogout : BaseServerCmd
{
    #region Constructors
    public ServerCmdLogout() { }
    #endregion

    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["meta"] = GetType().Name;
        obj["id"] = (long)this.id;
        return obj;
    }
    #endregion
}
public sealed class ServerCmdLogoutUrl : BaseServerCmd
{
    #region Constructors
    public ServerCmdLogoutUrl() { }
    #endregion

    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["meta"] = GetType().Name;
        obj["id"] = (long)this.id;
        return obj;
    }
    #endregion
}
public class ServerCmdMobilePaymentSetup : BaseServerCmd
{
    #region Constructors
    /// <summary>
    /// Has no arguments, so the message holds only id and meta.
    /// </summary>
    public ServerCmdMobilePaymentSetup()
    {
    }
    #endregion

    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        // Writes id before meta, the reverse of most commands; both keys are still present.
        obj["id"] = (long)this.id;
        // base.GetType() still returns the runtime type, so meta is "ServerCmdMobilePaymentSetup",
        // the same value GetType() would give.
        obj["meta"] = base.GetType().Name;
        return obj;
    }
    #endregion
}
public class ServerCmdPortalLoginMobile : BaseServerCmd
{
    #region Fields
    public string deviceId;
    public string token;
    public string tokenSecret;
    #endregion

    #region Constructors
    public ServerCmdPortalLoginMobile()
    {
    }

    /// <summary>
    /// Stores the device id together with the token and its secret; the parameterless overload
    /// leaves all three null.
    /// </summary>
    public ServerCmdPortalLoginMobile(string deviceId, string token, string tokenSecret)
    {
        this.deviceId = deviceId;
        this.token = token;
        this.tokenSecret = tokenSecret;
    }
    #endregion

    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["id"] = (long)this.id;
        obj["meta"] = base.GetType().Name;
        // The three strings are written as given, including null if the parameterless constructor
        // was used and the fields were never assigned.
        obj["deviceId"] = deviceId;
        obj["token"] = token;
        obj["tokenSecret"] = tokenSecret;
        return obj;
    }
    #endregion
}
public class ServerCmdPortalRegisterMobile : BaseServerCmd
{
    #region Fields
    public string deviceId;
    public string token;
    public string tokenSecret;
    #endregion

    #region Constructors
    public ServerCmdPortalRegisterMobile()
    {
    }

    /// <summary>
    /// Same three values as the portal login command, but the message is told apart by the
    /// different meta name.
    /// </summary>
    public ServerCmdPortalRegisterMobile(string deviceId, string token, string tokenSecret)
    {
        this.deviceId = deviceId;
        this.token = token;
        this.tokenSecret = tokenSecret;
    }
    #endregion

    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["id"] = (long)this.id;
        obj["meta"] = base.GetType().Name;
        // Key names are identical to the portal login message, so only the meta value separates
        // the two.
        obj["deviceId"] = deviceId;
        obj["token"] = token;
        obj["tokenSecret"] = tokenSecret;
        return obj;
    }
    #endregion
}
public class ServerCmdRegisterMobile : BaseServerCmd
{
    #region Fields
    public string deviceId;
    public string userName;
    public string password;
	public bool isLogin;	
    #endregion

    #region Constructors
    public ServerCmdRegisterMobile()
    {
    }

    /// <summary>
    /// The isLogin flag lets one message type carry either a login or a registration with the same
    /// credential fields.
    /// </summary>
    public ServerCmdRegisterMobile(string deviceId, string userName, string password, bool isLogin)
    {
        this.deviceId = deviceId;
        this.userName = userName;
        this.password = password;
		this.isLogin = isLogin;
    }
    #endregion

    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["id"] = (long)this.id;
        obj["meta"] = base.GetType().Name;
        obj["deviceId"] = deviceId;
        obj["userName"] = userName;
        // The password string is placed in the document as given.
        obj["password"] = password;
		// The bool is wrapped explicitly in a BSONValue before being stored under its key.
		obj["isLogin"] = new BSONValue(isLogin);
        return obj;
    }
    #endregion
}
public class ServerCmdTrafoBuy : BaseServerCmd
{
    #region Fields
    public int trafoRef;
    #endregion

    #region Constructors
    /// <summary>
    /// The parameterless overload below leaves trafoRef at 0.
    /// </summary>
    public ServerCmdTrafoBuy(int trafoRef)
    {
        this.trafoRef = trafoRef;
    }

    public ServerCmdTrafoBuy() { }
    #endregion


    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["meta"] = GetType().Name;
        obj["id"] = (long)this.id;
        obj["trafoRef"] = trafoRef;
        return obj;
    }
    #endregion
}
public class ServerCmdUnitBuy : BaseServerCmd
{
    #region Fields
    public int unitRef;
    public int buildingRef;
    public int slotPos;
    #endregion

    #region Constructors
    /// <summary>
    /// Ties the unit reference to a building and a slot position inside it; the parameterless
    /// overload leaves all three at 0.
    /// </summary>
    public ServerCmdUnitBuy(int unitRef, int buildingRef, int slotPos)
    {
        this.unitRef = unitRef;
        this.buildingRef = buildingRef;
        this.slotPos = slotPos;
    }

    public ServerCmdUnitBuy() { }
    #endregion


    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["meta"] = GetType().Name;
        obj["id"] = (long)this.id;
        // All three ints are sent as given with no range checks.
        obj["unitRef"] = unitRef;
        obj["buildingRef"] = buildingRef;
        obj["slotPos"] = slotPos;
        return obj;
    }
    #endregion
}
public class ServerCmdUnitDestroy : BaseServerCmd
{
    #region Fields
    public int unitId;
    #endregion

    #region Constructors
    public ServerCmdUnitDestroy(int unitId)
    {
        this.unitId = unitId;
    }
    #endregion
    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["meta"] = GetType().Name;
        obj["id"] = (long)this.id;
        // Identifies one unit instance by unitId, not by its catalogue reference.
        obj["unitId"] = unitId;
        return obj;
    }
    #endregion
}
public class ServerCmdUnitRepair : BaseServerCmd
{
    #region Fields
    public int unitId;
    #endregion

    #region Constructors
    public ServerCmdUnitRepair(int unitId)
    {
        this.unitId = unitId;
    }
    #endregion


    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["meta"] = GetType().Name;
        obj["id"] = (long)this.id;
        // Same payload shape as the destroy command; only meta tells the two apart.
        obj["unitId"] = unitId;
        return obj;
    }
    #endregion
}
public class ServerCmdUnitRepairAll : BaseServerCmd
{
    #region Fields
    public Collection<int> unitIds;
    #endregion

    #region Constructors
    /// <summary>
    /// Keeps a reference to the caller's collection, so ids added before Encode runs are included.
    /// </summary>
    public ServerCmdUnitRepairAll(Collection<int> unitIds)
    {
        this.unitIds = unitIds;
    }
    #endregion


    #region Methods
    public override BSONObject Encode()
    {
        BSONObject obj = new BSONObject();
        obj["meta"] = GetType().Name;
        obj["id"] = (long)this.id;
        // The array is stored under the key first, and the loop then appends to it through
        // obj["unitIds"] rather than through a local variable.
        obj["unitIds"] = new BSONArray();
        // Ids are appended in enumeration order; an empty collection yields an empty array, and a
        // null one makes the foreach throw NullReferenceException.
        foreach (int unitId in unitIds)
        {
            obj["unitIds"].Add(unitId);
        }
        return obj;
    }
    #endregion
}
