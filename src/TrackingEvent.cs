/// <summary>
/// One analytics event, uploaded as JSON through TrackingEngine. The sender fills the fields that
/// describe it; RemoteSaves adds who the player is (guid, level, balance, ...) before the upload.
/// Enums go out by name; unset details stay null.
/// </summary>
public class TrackingEvent
{
	#region what happened
	public TrackingEventCategory category;
	/// <summary>
	/// Nullable so that an event built with only a category leaves the type out, instead of sending
	/// the enum's zero value.
	/// </summary>
	public TrackingEventType? type;
	public TrackingEventSub1? sub1;
	public TrackingEventSub2? sub2;
	public string sub3;
	public string sub4;
	public string sub5;
	public string sub6;
	/// <summary>
	/// Value-type fields such as val, cnt, bet, secs and usd default to zero, not null, so an unset
	/// one cannot be told from a real zero.
	/// </summary>
	public double val;
	public double val2;
	public int cnt;
	public string txt_val;
	public string mmpName;
	public bool dev;
	#endregion

	#region player (filled in by RemoteSaves)
	public string playerGuid;
	public string playerFbId;
	public string platform;
	public int version_number;
	public int release_version;
	public bool is_payer;
	public double bank_balance;
	public int level;
	public double experience;
	public int themesUnlocked;
	#endregion

	#region play
	public string machine;
	public string previous_machine;
	public string feature;
	public string action;
	public ulong bet;
	public ulong spins;
	public ulong wins;
	public ulong win;
	public ulong win_multiple;
	public float secs;
	public ulong coin_source;
	public ulong coin_sink;
	public ulong exp_source;
	public ulong key_source;
	public ulong keys;
	public ulong vip_exp_source;
	public ulong vip_exp_sink;
	public ulong vip_lvl;
	public string reward_1;
	public string reward_2;
	#endregion

	#region tournament
	public string tournament;
	public int tournament_length;
	public ulong tournament_rank;
	public ulong tournament_score;
	public ulong tournament_gems_source;
	#endregion

	#region store and promos
	public string sku;
	public string store;
	public string promo;
	public string segment;
	public string interaction;
	public string refer;
	public string discount;
	public float usd;
	#endregion

	#region social
	public string target_fbId;
	public string fb_req_id;
	#endregion

	#region attribution
	public string AdjustDeviceId;
	public string AndroidId;
	public string TrackerName;
	public string TrackerToken;
	public string Network;
	public string Campaign;
	public string AdGroup;
	public string Creative;
	public string ClickLabel;
	#endregion

	/// <summary>
	/// The type stays null here, so the event goes out with only its category.
	/// </summary>
	public TrackingEvent(TrackingEventCategory category)
	{
		this.category = category;
	}

	public TrackingEvent(TrackingEventCategory category, TrackingEventType type)
	{
		this.category = category;
		this.type = type;
	}
}
