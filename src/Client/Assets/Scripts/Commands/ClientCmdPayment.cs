using Kernys.Bson;

public class ClientCmdPayment : BaseClientCmd
{
    /// <summary>
	/// Decodes the received BSON data from the server computer.
	/// This function is implemented for all commands that are sent from the server.
	/// </summary>
    /// <param name="obj">The BSON object that contains the binary data.</param>
    public override void Decode(BSONObject obj)
    {
        this.id = obj["id"].int32Value;
        this.meta = obj["meta"].stringValue;
        this.errorCode = (int)obj["errorCode"];

        this.payment = (int)obj["payment"];
        this.total = (int)obj["total"];
    }

    public int payment;
    public int total;
}
