// Stand-in for the attribution SDK (com.adjust.sdk): takes the configuration it is started with and sends
// nothing; the attribution never changes, so the attribution callback is never called.
using System;

namespace com.adjust.sdk
{
	public enum AdjustEnvironment
	{
		Production
	}

	public class AdjustAttribution
	{
		public string trackerToken;
		public string trackerName;
		public string network;
		public string campaign;
		public string adgroup;
		public string creative;
		public string clickLabel;
	}

	public class AdjustConfig
	{
		public AdjustConfig(string appToken, AdjustEnvironment environment)
		{
		}

		public void setAttributionChangedDelegate(Action<AdjustAttribution> attributionChangedDelegate, string sceneName)
		{
		}
	}

	public static class Adjust
	{
		public static void start(AdjustConfig adjustConfig)
		{
		}
	}
}
