/*
 * Sends friend invitations by email or SMS. Each button handler first waits for a saved guid if
 * there is none yet, then logs a tracking event and fetches an invite URL for its channel. It
 * shortens that URL through the bitly API and passes the result to the platform composer. If
 * shortening fails, the full URL is sent instead, so the composer opens in either case.
 */
using System.Collections;
using UnityEngine;
using FC;
using Debug = FC.Debug;

public static class InviteFriends {
	/// <summary>
	/// Members are cast to int and passed to GetFriendInviteUrl, so reordering them changes the
	/// value requested.
	/// </summary>
	public enum FriendRequestType {
		None,
		Facebook,
		Email,
		TextMessage,
	}
    
    // http://developer.bitly.com/docs
    const string BITLY_ACCESS_TOKEN = "YOUR_BITLY_ACCESS_TOKEN";
    /// <summary>
    /// The escaped long URL is appended last; format=txt makes the reply body the short URL itself
    /// rather than a structured response.
    /// </summary>
    const string BITLY_SHORTEL_URL = "https://api-ssl.bitly.com/v3/shorten" +
        "?access_token=" + BITLY_ACCESS_TOKEN +
        "&format=txt&longUrl=";
    
    const string _emailSubject = "Try this fun slots game!";
    /// <summary>
    /// "%URL%" is replaced in SendEmail, and the body uses HTML line breaks and a link.
    /// </summary>
    const string _emailText = "I just played Double Diamond Casino and it was fantastic.<br>\n" +
            "Get it now, it's FREE!<br>\n" +
            "<a href=\"%URL%\">Click here from your phone or tablet to download</a>";
    const string _smsText = "Check out this fun slots game! %URL%";


    public const string _facebookTitle = "Join me on a Double Diamond Casino!";
    public const string _facebookMessage = "Double Diamond Casino is a great new slots game I just found. Come play with me!";

	/// <summary>
	/// This is a coroutine, and exactly one of the two callbacks runs after the request finishes.
	/// The reply text is trimmed before it is passed on.
	/// </summary>
	public static IEnumerator ShortenUrl(string url, System.Action<string> successCb, System.Action errorCb) {
        // Escaping keeps the long URL's own query characters from being read as parameters of the
        // shorten request.
        url = WWW.EscapeURL(url);
        WWW getUrl = new WWW(BITLY_SHORTEL_URL + url);
        yield return getUrl;
        if (getUrl.error != null) {
            Debug.Log(BITLY_SHORTEL_URL + url);
            Debug.Log(getUrl.error);
            errorCb();
        } else {
            successCb(getUrl.text.Trim());
        }
    }

    public static void EmailFriendButtonPressed() {
        // With no guid yet, the handler reschedules itself through WaitForGuid and returns, so the
        // tracking event and invite happen only once the guid exists.
        if (string.IsNullOrEmpty(DataPersister.instance._data.guid)) {
            Brain.instance.StartCoroutine(WaitForGuid(EmailFriendButtonPressed));
            return;
        }
        
        TrackingEvent evt = new TrackingEvent(TrackingEventCategory.channel);
        evt.sub1 = TrackingEventSub1.email;
        evt.sub2 = TrackingEventSub2.invite;
        evt.sub6 = TrackingEventSub6.send.ToString();
        evt.cnt = 1;
        evt.mmpName = "invite_sent";
        TrackingEngine.UploadEvent(evt, true);
        
        // If shortening fails, the error callback sends this unshortened url.
        string url = RemoteSaves.instance.GetFriendInviteUrl((int)FriendRequestType.Email);
        Brain.instance.StartCoroutine(ShortenUrl(url, 
            (string shortUrl)=>{ SendEmail(shortUrl);},
            ()=>{ SendEmail(url);}
        ));
    }

    public static void SendEmail(string url) {
        SocialNetworkFacebook.SetPortraitEnabled();

        string text = _emailText.Replace("%URL%", url);
        EtceteraAndroid.showEmailComposer(string.Empty, _emailSubject, text, true);
    }

    public static void TextFriendButtonPressed() {
        if (string.IsNullOrEmpty(DataPersister.instance._data.guid)) {
            Brain.instance.StartCoroutine(WaitForGuid(TextFriendButtonPressed));
            return;
        }
        
        TrackingEvent evt = new TrackingEvent(TrackingEventCategory.channel);
        evt.sub1 = TrackingEventSub1.sms;
        evt.sub2 = TrackingEventSub2.invite;
        evt.sub6 = TrackingEventSub6.send.ToString();
        evt.cnt = 1;
        evt.mmpName = "invite_sent";
        TrackingEngine.UploadEvent(evt, true);
        
        string url = RemoteSaves.instance.GetFriendInviteUrl((int)FriendRequestType.TextMessage);
        Brain.instance.StartCoroutine(ShortenUrl(url,
            (string shortUrl)=> { SendText(shortUrl); },
            ()=>{ SendText(url); }
        ));
    }

    static void SendText(string url) {
        SocialNetworkFacebook.SetPortraitEnabled();

        string text = _smsText.Replace("%URL%", url);
        // On devices without an SMS composer, a dialog is shown instead.
        if (EtceteraAndroid.isSMSComposerAvailable()) {
            EtceteraAndroid.showSMSComposer(text);
        } else {
            UiManager.instance.ShowGenericDialog("SMS not enabled", "SMS is not enabled on this device", null, "OK", string.Empty);
        }
    }
	
	/// <summary>
	/// Shows the downloading dialog and polls for the guid once per frame, hides the dialog when
	/// the guid appears, then calls cb. If a guid already exists, cb runs at once and no dialog is
	/// shown.
	/// </summary>
	static IEnumerator WaitForGuid(System.Action cb) {
		if (string.IsNullOrEmpty(DataPersister.instance._data.guid)) {			
			Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.DownloadingTuningData, "inviting friends but no guid yet");
			
			while (string.IsNullOrEmpty(DataPersister.instance._data.guid)) {				
				// In a Unity coroutine, yielding a plain value resumes on the next frame.
				yield return 1;
			}
			
			DownloadingAndErrorDialog dialogInst = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadingTuningData);
			if (dialogInst != null) {
				dialogInst.HideImmediately();
			}
		}
		
		cb();
	}
}
