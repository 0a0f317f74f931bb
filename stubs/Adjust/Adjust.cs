// Stand-in for the attribution SDK (com.adjust.sdk): keeps the configuration it was started with and
// sends nothing; the attribution never changes, so the attribution callback is never called.
using System;

namespace com.adjust.sdk
{
	public enum AdjustEnvironment
	{
		Sandbox,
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
		internal readonly string appToken;
		internal readonly AdjustEnvironment environment;
		internal Action<AdjustAttribution> attributionChangedDelegate;
		internal string sceneName;

		public AdjustConfig(string appToken, AdjustEnvironment environment)
		{
			this.appToken = appToken;
			this.environment = environment;
		}

		public void setAttributionChangedDelegate(Action<AdjustAttribution> attributionChangedDelegate, string sceneName)
		{
			this.attributionChangedDelegate = attributionChangedDelegate;
			this.sceneName = sceneName;
		}
	}

	public static class Adjust
	{
		// The configuration of the last start, or null before it.
		static AdjustConfig s_config;

		public static void start(AdjustConfig adjustConfig)
		{
			s_config = adjustConfig;
		}
	}
}
