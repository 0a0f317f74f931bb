/*
 * Server reply saying whether a receipt was valid for a guid and device, possibly from a sandbox,
 * with the hash text that ValidatingMessage checks.
 */
using System.Linq;
using System.Text;

public class ReceiptVerificationResponse : ValidatingMessage
{
	public ReceiptVerificationResponse()
	{
	}

	public string guid;
	public bool valid;
	public string deviceId;
	public string receiptId;
    public bool sandbox;

    public static StringBuilder sb = new StringBuilder();
	public override string GetHashMessage()
	{
		sb.Length = 0;
		sb.Append(receiptId);
		sb.Append(",");
		sb.Append(valid);
		sb.Append(",");
		sb.Append(guid);
		sb.Append(",");
		sb.Append(deviceId);
        // Sandbox is added with no separator and only when true. For example, device "abc" ends
        // the text as "abcTrue".
        if (sandbox) sb.Append(sandbox);
		return sb.ToString();
	}
}
