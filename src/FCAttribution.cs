using com.adjust.sdk;

public class FCAttribution
{
	/// <summary>
	/// Adjust calls this when attribution changes. It forwards the attribution fields together with
	/// device ids, which are null when they cannot be read.
	/// </summary>
	public static void AdjustAttributionCallback(AdjustAttribution attribute)
	{
		ZENLANIX.Debug.LogFormat("FCAttribution.AdjustAttributionCallback: {0}, {1}, {2}, {3}",
			attribute.trackerName, attribute.network, attribute.campaign, attribute.clickLabel);

		TrackingEngine.UploadEvent (new TrackingEvent (TrackingEventCategory.attribution, TrackingEventType.attribution_changed) {
			TrackerName = attribute.trackerName,
			TrackerToken = attribute.trackerToken,
			Network = attribute.network,
			Campaign = attribute.campaign,
			AdGroup = attribute.adgroup,
			Creative = attribute.creative,
			AdjustDeviceId = AdjustExtension.AdvertisingId,
			AndroidId = AdjustExtension.AndroidId,
			ClickLabel = attribute.clickLabel
		}, true);
	}
}
