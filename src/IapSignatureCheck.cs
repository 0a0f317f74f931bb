/*
 * Keeps one Google Play purchase in memory with its receipt JSON, signature, result callbacks and
 * tracking events, so its receipt check can be sent and sent again through RemoteSaves. The
 * purchase overload of Verify stores the purchase and callbacks, and the json overload stores the
 * receipt fields. Each overload sends the check only once json, signature and purchase are all
 * present. Success or Error later runs the matching callback and passes the tracking events to
 * IAPManager with the result.
 */
using System;
using System.Collections.Generic;

using Prime31;

/// <summary>
/// Cached to memory for signature retry
/// </summary>
public class IapSignatureCheck
{
    private GooglePurchase _purchase;
    private List<TrackingEvent> _trackingEvents;
    private string _json;
    private string _signature;
    private Action<GooglePurchase> _successCb;
    private Action<string, int> _failCb;

    public IapSignatureCheck()
    {
    }

	public string json
	{
		get
        {
            return _json;
		}
	}
	
	public string signature
	{
		get
        {
            return _signature;
		}
	}

    /// <summary>
    /// sku, token and orderId come from the stored purchase and are empty strings until a purchase
    /// is set.
    /// </summary>
    public string sku
    {
        get
        {
            return _purchase == null ? string.Empty : _purchase.productId;
        }
    }

    public string token
    {
        get
        {
            return _purchase == null ? string.Empty : _purchase.purchaseToken;
        }
    }

    public string orderId
    {
        get
        {
            return _purchase == null ? string.Empty : _purchase.orderId;
        }
    }

    public bool Verify(string json, string signature)
    {
        _json = json;
        _signature = signature;
        return Verify();
    }

    public bool Verify(GooglePurchase purchase, Action<GooglePurchase> successCb, Action<string, int> failCb, List<TrackingEvent> trackingEvents)
    {
        _purchase = purchase;
        _successCb = successCb;
        _failCb = failCb;
        // Passing null keeps the events from an earlier call, so a retry without events still
        // reports the first ones.
        if (trackingEvents != null)
        {
            _trackingEvents = trackingEvents;
        }

        if (_trackingEvents != null)
        {
            // Each event is stamped with this purchase's order id.
            for(int i = 0, count = _trackingEvents.Count; i < count; ++i) {
                var item = _trackingEvents[i];
                if (item != null) {
                    item.txt_val = purchase.orderId;
                }
            }
        }

        return Verify();
    }

    public override string ToString()
    {
        return string.Format("sig({0}) sku({1}) json({2})", _signature, _purchase.productId, _json);
    }

    private bool Verify()
    {
        bool ret = false;
        if (string.IsNullOrEmpty(_json) == false &&
            string.IsNullOrEmpty(_signature) == false &&
            _purchase != null)
        { 
            // Returns true only when the request was handed to RemoteSaves; the result is reported
            // separately through Success or Error.
            RemoteSaves.instance.VerifyReceipt(this);
            ret = true;
        }
        return ret;
    }

    public void Success()
    {
        if (_successCb != null)
            _successCb(_purchase);

        SendEvents(true);
    }

    public void Error(string msg)
    {
        if (_failCb != null)
        {
            // The failure callback always gets 0 as its int argument.
            _failCb(msg, 0);
        }

        SendEvents(false);
    }

    public void SendEvents(bool success)
    {
        IAPManager.instance.SendEvents(success, _trackingEvents);
    }
}
