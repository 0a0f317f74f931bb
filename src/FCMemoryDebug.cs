/*
 * Samples device free memory and this process's memory use from Android APIs on a background Java
 * thread. init starts the thread once; updater finds the ActivityManager and this process id, then
 * refreshes the two static byte counts once a second. Readers such as FCDiagnostics only get the
 * latest values through Free and Used.
 */
using UnityEngine;
using System.Threading;

public static class FCMemoryDebug
{
	private static uint s_free = 0; // num bytes...
	public static uint Free
	{
		get { return s_free; }
	}

	private static uint s_used; // num bytes...
	public static uint Used
	{
		get { return s_used; }
	}
	
	private static AndroidJavaObject s_thread;

	public static void init()
	{
		// Guards against starting a second sampling thread on repeated calls.
		if (s_thread == null)
		{
			s_thread = new AndroidJavaObject("java.lang.Thread", new AndroidJavaRunnable(updater));
			s_thread.Call("start");
		}
	}

	public static void updater()
	{
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject> ("currentActivity");
		AndroidJavaObject context = activity.Call<AndroidJavaObject>("getApplicationContext");
		AndroidJavaObject service = context.Call<AndroidJavaObject>("getSystemService", new object[] { context.GetStatic<string> ("ACTIVITY_SERVICE") });

		int id = 0;
		using (AndroidJavaObject runningAppProcessInfo = new AndroidJavaObject("android.app.ActivityManager$RunningAppProcessInfo"))
		{
			// Fills the process info so its pid can be passed to getProcessMemoryInfo below.
			service.CallStatic("getMyMemoryState", runningAppProcessInfo);
			id = runningAppProcessInfo.Get<int>("pid");
		}

		while (true)
		{
			using (AndroidJavaObject memoryInfo = new AndroidJavaObject("android.app.ActivityManager$MemoryInfo"))
			{
				service.Call("getMemoryInfo", memoryInfo);
				// availMem is system-wide free memory in bytes.
				s_free = (uint) memoryInfo.Get<long>("availMem");
			}
			
			AndroidJavaObject[] processMemoryInfo = service.Call<AndroidJavaObject[]>("getProcessMemoryInfo", new object[] { new int[] {id} });
			if (processMemoryInfo.Length > 0)
			{
				// getTotalPss reports kilobytes, so multiplying by 1024 stores bytes, matching
				// Free.
				s_used = (uint) (processMemoryInfo[0].Call<int>("getTotalPss") * 1024);
				for (int i = 0; i < processMemoryInfo.Length; ++i)
					processMemoryInfo[i].Dispose();
			}
			
			Thread.Sleep(1000); // every 1 second...
		}
	}
}
