/*
 * Holds build-wide identifiers as compile-time constants, plus instance fields for starting keys,
 * the connect coin bonus and gift id, VIP point grants, the first bonus timer and the initial
 * theme list; constructing an object publishes it through the static instance field.
 */
using System.Collections.Generic;

public class GameConsts {
	public const string BUNDLE_ID = "com.dortarex.doublediamondcasino";
	public const string FB_APP_ID = "YOUR_FACEBOOK_APP_ID";
	public const string PRODUCT_NAME = "Double Diamond Casino";
	public const string APPLE_APP_ID = "YOUR_APPLE_APP_ID";
	public const string GAME_ID = "ddc";
	public const string ADJUST_APP_TOKEN = "YOUR_ADJUST_APP_TOKEN";
    public const string ADJUST_REVENUE_TRACKING_TOKEN = "YOUR_ADJUST_REVENUE_TOKEN";
    public const string PUSHWOOSH_APP_CODE = "YOUR_PUSHWOOSH_APP_CODE";
    public const int INCLUDED_THEMES_IN_BUILD = 1;
	public const string GOOGLE_IAB_KEY = "YOUR_GOOGLE_IAB_PUBLIC_KEY";
	public const string HOCKEY_APP_ID = "YOUR_HOCKEY_APP_ID";
	public const string HOCKEY_APP_SECRET = "YOUR_HOCKEY_APP_SECRET";

	public static GameConsts instance;

	public int START_KEYS = 1;

	public ulong ON_CONNECTED_COIN_BONUS = 5000;

	public string ON_CONNECTED_GIFT_GUID = "fb-connect";

	public int VIP_POINT_GRANT_LEVEL = 8;

	public int VIP_POINT_GRANT_AMOUNT = 100;

	/// <summary>
	/// Evaluates to 900 (15 * 60), stored as a float.
	/// </summary>
	public float FIRST_BONUS_TIME = 15 * 60;

	public List<string> INITIAL_THEMES = new List<string>{
		"vegaslights",
		"GoldenDragons"
	};

	public GameConsts()
	{
		// Each construction overwrites the static reference, so the most recently created object
		// is the one seen through instance.
		instance = this;
	}
}
