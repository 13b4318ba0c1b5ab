using System;
using Kernys.Bson;

/// <summary>
/// Server Command Object.
/// </summary>
public abstract class BaseClientCmd
{
    protected int id;
    protected string meta; // For debugging.
    protected int errorCode;

    public int ID
    {
        get
        {
            return this.id;
        }
    }

    public int ErrorCode
    {
        get
        {
            return this.errorCode;
        }
    }

    /// <summary>
    /// Decodes the received BSON data from the server computer.
    /// This function is implemented for all commands that are sent from the server.
    /// </summary>
    /// <param name="obj">The BSON object that contains the binary data.</param>
    public abstract void Decode(BSONObject obj);
}
