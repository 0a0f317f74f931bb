/// <summary>
/// The purchase sent as JSON to the server's request-id route (RemoteSaves.GetRequestId).
/// No code builds one or reads its contents.
/// </summary>
public class PurchaseRequest
{
}
