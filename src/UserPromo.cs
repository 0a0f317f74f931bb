/*
 * Plain data for saved promo state: a list of requested promo ids, a user record with inactive,
 * active and viewed timers plus forced-promo and version fields, and a per-promo timer.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PromoRequest
{
	public List<string> _promoIds = new List<string>();
}

public class UserPromo
{
	#region Constructors
	public UserPromo() {}
	#endregion

	#region Fields
	public bool _modified;

	public List<PromoTimer> _inactivePromos = new List<PromoTimer>();
	public List<PromoTimer> _activePromos = new List<PromoTimer>();
	public List<PromoTimer> _viewedPromos = new List<PromoTimer>();

	public string _promoToForceShow = string.Empty;
	public int _promoApiVersion;
	public int _releaseVersion;

	#endregion
}

public class PromoTimer
{
	#region Constructors
	public PromoTimer() {}
	public PromoTimer(string promoProxyGuid, bool started)
	{
		_promoProxyGuid = promoProxyGuid;
		_started = started;
		// Stores the local clock in ticks; the parameterless constructor leaves it at -1.
		_startTime = DateTime.Now.Ticks;
	}
	
	#endregion

	#region Fields
	public string _promoProxyGuid;
	public long _startTime = -1;
	public long _inactiveStartTime = -1;
	public bool _started;

	public int _seasonCount = -1;
	public string _seasonName;
	public DateTime _endTIme;
	#endregion
}
