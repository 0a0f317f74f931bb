// Stand-in for the store billing plug-in's product record (Prime31.GoogleSkuInfo): a product the store
// was asked about.
namespace Prime31
{
	public class GoogleSkuInfo
	{
		public string productId;
		/// <summary>The store's price text; the stand-in store knows no prices, so it is empty.</summary>
		public string price;
	}
}
