/*
 * Records the inputs of one timed bonus chest collection as a change entry that always runs
 * synchronously.
 */
using System;

public class PersistedDataChangeInfoCollectTimedBonusChest : PersistedDataChangeInfoBase
{
    public int numFriends;
    public bool fbLoggedIn;
    public DateTime collectionTime;
    public int collectionItems;
    public float bonusAmount;

    public PersistedDataChangeInfoCollectTimedBonusChest()
    {
        // Always executed synchronously.
        _isAsync = false;
    }
}
