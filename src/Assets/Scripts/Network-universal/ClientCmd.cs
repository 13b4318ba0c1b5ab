/*
 * These classes turn BSON responses from the server into typed fields. Each Decode first reads the
 * shared header fields id, meta and errorCode from BaseClientCmd, then fills a payload field only
 * when its key is present, meaning isNone is false. A missing key leaves that field as it was,
 * which is null on a new instance. Nested objects and array elements are passed to the matching
 * DAO's own Decode. Each collection is built new on every call, so decoding again replaces the old
 * list instead of adding to it.
 */
using System.Collections.ObjectModel;
using Kernys.Bson;
using UnityEngine;

/// <summary>
/// Payload can hold credit, buildings and crystalStacks, and each one is optional, so callers must
/// null-check each field on its own.
/// </summary>
public class ClientCmdUnitDestroyResp : BaseClientCmd
{
    #region Fields
    public CreditDAO credit;
    public Collection<BuildingDAO> buildings;
    public Collection<CrystalStackDAO> crystalStacks;
    #endregion

    #region Constructors
    public ClientCmdUnitDestroyResp() { }
    #endregion

    #region Methods
    public override void Decode(BSONObject obj)
    {
        id = obj["id"].int32Value;
        meta = obj["meta"].stringValue;
        // errorCode goes through the BSON value's explicit int conversion, while id reads
        // int32Value directly.
        errorCode = (int)obj["errorCode"];
        // Keys are looked up by name, so their order in the document does not matter. credit is
        // only created when the key exists.
        if (!obj["credit"].isNone)
        {
            credit = new CreditDAO();
            credit.Decode(obj["credit"]);
        }
        if (!obj["buildings"].isNone)
        {
            buildings = new Collection<BuildingDAO>();
            // The cast expects buildings to hold a BSON array. Any other value type makes the cast
            // throw, and fields decoded before it stay set.
            BSONArray arr = (BSONArray)obj["buildings"];
            for (int idx = 0; idx < arr.Count; idx++)
            {
                BuildingDAO building = new BuildingDAO();
                building.Decode(arr[idx]);
                // Array order is kept: a three-element array gives three BuildingDAO objects, and
                // element idx ends up at index idx.
                this.buildings.Add(building);
            }
        }
        if (!obj["crystalStacks"].isNone)
        {
            crystalStacks = new Collection<CrystalStackDAO>();
            // Same pattern as buildings, with each element decoded by CrystalStackDAO.
            BSONArray arr = (BSONArray)obj["crystalStacks"];
            for (int idx = 0; idx < arr.Count; idx++)
            {
                CrystalStackDAO crystalStack = new CrystalStackDAO();
                crystalStack.Decode(arr[idx]);
                this.crystalStacks.Add(crystalStack);
            }
        }
    }
    #endregion
}
/// <summary>
/// Payload is an optional credit and an optional list of UnitDAO. An empty units array gives an
/// empty collection, not null.
/// </summary>
public class ClientCmdUnitRepairAllResp : BaseClientCmd
{
    #region Fields
    public Collection<UnitDAO> units;
    public CreditDAO credit;
    #endregion

    #region Constructors
    public ClientCmdUnitRepairAllResp() { }
    #endregion

    #region Methods
    public override void Decode(BSONObject obj)
    {
        id = obj["id"].int32Value;
        meta = obj["meta"].stringValue;
        errorCode = (int)obj["errorCode"];
        if (!obj["credit"].isNone)
        {
            credit = new CreditDAO();
            credit.Decode(obj["credit"]);
        }
        if (!obj["units"].isNone)
        {
            units = new Collection<UnitDAO>();
            BSONArray arr = (BSONArray)obj["units"];
            for (int idx = 0; idx < arr.Count; idx++)
            {
                UnitDAO unit = new UnitDAO();
                unit.Decode(arr[idx]);
                this.units.Add(unit);
            }
        }
    }
    #endregion
}
/// <summary>
/// Payload is a single optional UnitDAO plus an optional building list, decoded the same way as in
/// the other responses.
/// </summary>
public class ClientCmdUnitRepairResp : BaseClientCmd
{
    #region Fields
    public UnitDAO unit;
    public Collection<BuildingDAO> buildings;
    #endregion

    #region Constructors
    public ClientCmdUnitRepairResp() { }
    #endregion

    #region Methods
    public override void Decode(BSONObject obj)
    {
        id = obj["id"].int32Value;
        meta = obj["meta"].stringValue;
        errorCode = (int)obj["errorCode"];
        if (!obj["unit"].isNone)
        {
            unit = new UnitDAO();
            unit.Decode(obj["unit"]);
        }
        if (!obj["buildings"].isNone)
        {
            buildings = new Collection<BuildingDAO>();
            BSONArray arr = (BSONArray)obj["buildings"];
            for (int idx = 0; idx < arr.Count; idx++)
            {
                BuildingDAO building = new BuildingDAO();
                building.Decode(arr[idx]);
                this.buildings.Add(building);
            }
        }
    }
    #endregion
}
/// <summary>
/// Only the header fields and an optional single UnitDAO are decoded.
/// </summary>
public class ClientCmdUnitSetResp : BaseClientCmd
{
    #region Fields
    public UnitDAO unit;
    #endregion

    #region Constructors
    public ClientCmdUnitSetResp() { }
    #endregion

    #region Methods
    public override void Decode(BSONObject obj)
    {
        id = obj["id"].int32Value;
        meta = obj["meta"].stringValue;
        errorCode = (int)obj["errorCode"];
        if (!obj["unit"].isNone)
        {
            unit = new UnitDAO();
            unit.Decode(obj["unit"]);
        }
    }
    #endregion
}
/// <summary>
/// Three independent optional parts: unit, crystalLoot and buildings. Any of them may be absent
/// while the others are present.
/// </summary>
public class ClientCmdUnitUpgradeResp : BaseClientCmd
{
    #region Fields
    public UnitDAO unit;
    public CrystalLootDAO crystalLoot;
    public Collection<BuildingDAO> buildings;
    #endregion

    #region Constructors
    public ClientCmdUnitUpgradeResp() { }
    #endregion

    #region Methods
    /// <summary>
    /// The header fields are read before the optional parts, so errorCode is set even when every
    /// payload key is missing.
    /// </summary>
    public override void Decode(BSONObject obj)
    {
        id = obj["id"].int32Value;
        meta = obj["meta"].stringValue;
        errorCode = (int)obj["errorCode"];
        if (!obj["unit"].isNone)
        {
            unit = new UnitDAO();
            unit.Decode(obj["unit"]);
        }
        if (!obj["crystalLoot"].isNone)
        {
            crystalLoot = new CrystalLootDAO();
            crystalLoot.Decode(obj["crystalLoot"]);
        }
        if (!obj["buildings"].isNone)
        {
            buildings = new Collection<BuildingDAO>();
            BSONArray arr = (BSONArray)obj["buildings"];
            for (int idx = 0; idx < arr.Count; idx++)
            {
                BuildingDAO building = new BuildingDAO();
                building.Decode(arr[idx]);
                this.buildings.Add(building);
            }
        }
    }
    #endregion
}
/// <summary>
/// Carries no payload. The outcome is shown only through the header fields, errorCode among them.
/// </summary>
public sealed class ClientCmdUserNameChangeResp : BaseClientCmd
{
    #region Constructors
    public ClientCmdUserNameChangeResp() { }
    #endregion

    #region Methods
    public override void Decode(BSONObject obj)
    {
        id = obj["id"].int32Value;
        meta = obj["meta"].stringValue;
        errorCode = (int)obj["errorCode"];
    }
    #endregion
}
/// <summary>
/// Same as the name-change response: header fields only, with no payload fields.
/// </summary>
public sealed class ClientCmdUserPasswordChangeResp : BaseClientCmd
{
    #region Constructors
    public ClientCmdUserPasswordChangeResp() { }
    #endregion

    #region Methods
    public override void Decode(BSONObject obj)
    {
        id = obj["id"].int32Value;
        meta = obj["meta"].stringValue;
        errorCode = (int)obj["errorCode"];
    }
    #endregion
}
/// <summary>
/// battleUser stays null unless the key is present. In that case BattleUserDAO decodes the nested
/// object.
/// </summary>
public sealed class ClientCmdUserVisitResp : BaseClientCmd
{
    #region Fields
    public BattleUserDAO battleUser;
    #endregion

    #region Constructors
    public ClientCmdUserVisitResp() { }
    #endregion

    #region Methods
    public override void Decode(BSONObject obj)
    {
        id = obj["id"].int32Value;
        meta = obj["meta"].stringValue;
        errorCode = (int)obj["errorCode"];
        if (!obj["battleUser"].isNone)
        {
            battleUser = new BattleUserDAO();
            battleUser.Decode(obj["battleUser"]);
        }
    }
    #endregion
}
/// <summary>
/// hashCheck holds plain booleans, not DAO objects.
/// </summary>
public sealed class ClientCmdVersionCheckResp : BaseClientCmd
{
    #region Fields
    public Collection<bool> hashCheck;
    #endregion

    #region Constructors
    public ClientCmdVersionCheckResp() { }
    #endregion

    #region Methods
    public override void Decode(BSONObject obj)
    {
        id = obj["id"].int32Value;
        meta = obj["meta"].stringValue;
        errorCode = (int)obj["errorCode"];
        if (!obj["hashCheck"].isNone)
        {
            hashCheck = new Collection<bool>();
            BSONArray arr = (BSONArray)obj["hashCheck"];
            for (int idx = 0; idx < arr.Count; idx++)
            {
                // Each element is read with boolValue, and index i matches index i in the server
                // array. For example, [true, false] gives a hashCheck[1] of false.
                hashCheck.Add(arr[idx].boolValue);
            }
        }
    }
    #endregion
}
