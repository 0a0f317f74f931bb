/*
 * Holds a profile snapshot of the player and device. UpdateData refreshes its identity, device and
 * screen fields from DataPersister, Unity's SystemInfo and Screen, and DeviceNotifs, while gender,
 * locale, location, birthday, email and avatarUrl are left as they are.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;

public class UserTrackingData
{
    /// <summary>
    /// The single shared instance, kept out of JSON output by JsonFx's JsonIgnore.
    /// </summary>
    [JsonIgnore]
    static public UserTrackingData _instance = new UserTrackingData();

    public string gameId;
    public string snid;
    public string guid;
    public string gender;
    public string first_name;
    public string locale;
    public string location;
    public DateTime birthday;
    public string email;
    public string avatarUrl;
    public DateTime created;
    public string device;
    public string os;
    public string osVersion;
    public string screenRes;
    public List<string> pushTokens { get; set; }

    public void UpdateData()
    {
        gameId = "galmerex";
        guid = DataPersister.instance._data.guid;
        snid = DataPersister.instance._FacebookUserId;

        first_name = DataPersister.instance._FirstName;
        device = UnityEngine.SystemInfo.deviceModel;
        osVersion = UnityEngine.SystemInfo.operatingSystem;
        os = HelperMethods.OperatingSystem;
        // Written as width "x" height, for example "1920x1080".
        screenRes = UnityEngine.Screen.width + "x" + UnityEngine.Screen.height;

        created = DataPersister.instance._data.createdDate;
        // Offering push tokens up by default
        if (DeviceNotifs._pushToken.IsNotEmpty())
        {
            pushTokens = new List<string> {DeviceNotifs._pushToken};
        }
    }
}
