/// <summary>
/// Marks an app-version change for synchronous execution; Commit stamps persisted data with the
/// build date, a fixed client version, the device id and the platform, and counts one more session
/// per call.
/// </summary>
public class PersistedDataChangeInfoSetAppVersion : PersistedDataChangeInfoBase
{
    public int gameVersion;
    public int clientGameVersion;
    public string deviceId;
    public int numSessions;
    public int platform;

    public PersistedDataChangeInfoSetAppVersion()
    {
        // Always executed synchronously.
        _isAsync = false;
    }

    public static void Commit(PersistedData pd)
    {
        pd.gameVersion = AppVersion.buildDateInt;
        pd.clientGameVersion = 59;
        pd.deviceId = HelperMethods.DeviceId;
        pd.platform = DataPersister.GetPlatform();
        pd.numSessions += 1;
    }
}
