/// <summary>
/// Settings for one VIP level: its name, the points needed to reach the next level, multipliers for
/// coin packages, VIP points, XP and daily gifts, a VIP service flag and a bonus key count. Bonus
/// keys and the daily gift multiplier default to zero when omitted.
/// </summary>
public struct VipLevelInfo
{
    public string _name;
    public int _pointsToNextLevel;
    public float _coinPackageMultiplier;
    public float _vipPointMultiplier;
    public float _xpMultiplier;
    public bool _vipService;
    public int _bonusKeys;
    public float _dailyGiftMultiplier;

    public VipLevelInfo(string name, int pointsToNextLevel, float coinPackageMult, float vipPointMult, float xpMult, bool vipService, int bonusKeys = 0, float dailyGiftMultiplier = 0.0f)
    {
        _name = name;
        _pointsToNextLevel = pointsToNextLevel;
        _coinPackageMultiplier = coinPackageMult;
        _vipPointMultiplier = vipPointMult;
        _xpMultiplier = xpMult;
        _vipService = vipService;
        _bonusKeys = bonusKeys;
        _dailyGiftMultiplier = dailyGiftMultiplier;
    }

}
