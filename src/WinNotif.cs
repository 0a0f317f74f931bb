/// <summary>
/// A notification of another player's recent win, as the server lists them (the answer of
/// RemoteSaves.GetWinNotifications); the save keeps the unseen ones in PersistedDataLog.winNotifs.
/// No code reads its contents.
/// </summary>
public class WinNotif
{
}
