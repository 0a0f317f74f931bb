// Stand-in for the store billing plug-in's purchase record (Prime31.GooglePurchase): one bought
// product as the store reports it, with the store's JSON and its signature.
namespace Prime31
{
	public class GooglePurchase
	{
		public string orderId;
		public string productId;
		public string purchaseToken;
		public string originalJson;
		public string signature;

		public override string ToString()
		{
			return string.Format("<GooglePurchase> productId: {0}, orderId: {1}, purchaseToken: {2}", productId, orderId, purchaseToken);
		}
	}
}
