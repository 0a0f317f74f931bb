/*
 * Full-screen dialog that shows two lines of text and passes a yes or no answer, together with the
 * save data given to SetData, to one callback. SetData must run before either button is pressed,
 * because the buttons write into the data object it creates.
 */
using System;
using TMPro;
using UnityEngine;

public class CloudSyncDialog : FullScreenWindow
{
public class CloudSyncData
{
public bool p1;
public string newSaveJson;
public string newSaveGuid;
public int newSaveRid;
public int newSaveVersion;
}

public TextMeshProUGUI _bodyText1;
public TextMeshProUGUI _bodyText2;
public Action<CloudSyncData> _dialogClosedCb;
public CloudSyncData _cloudSyncData;
public static CloudSyncDialog instance;

public override void Awake()
{
instance = this;
_sExpandFromPosition = null;
base.Awake();
}

public override void Start()
{
base.Start();
DoneLoading();
}

protected override bool Advance()
{
return true;
}

/// <summary>
/// Each call replaces the callback and builds a fresh data object, so nothing carries over from an
/// earlier call.
/// </summary>
public void SetData(string bodyText1, string bodyText2, Action<CloudSyncData> callback, string newSaveJson, string newSaveGuid, int newSaveRID, int newSaveVersion)
{
_bodyText1.text = bodyText1;
_bodyText2.text = bodyText2;
_dialogClosedCb = callback;
_cloudSyncData = new CloudSyncData();
_cloudSyncData.newSaveGuid = newSaveGuid;
_cloudSyncData.newSaveJson = newSaveJson;
_cloudSyncData.newSaveRid = newSaveRID;
_cloudSyncData.newSaveVersion = newSaveVersion;
}

public void YesButtonClicked()
{
if (_dialogClosedCb != null)
{
_cloudSyncData.p1 = true;
_dialogClosedCb.Invoke(_cloudSyncData);
// Clearing the callback means it fires at most once; a later press only hides the dialog.
_dialogClosedCb = null;
}
Hide(true);
}
public void NoButtonClicked()
{
if (_dialogClosedCb != null)
{
_cloudSyncData.p1 = false;
_dialogClosedCb.Invoke(_cloudSyncData);
_dialogClosedCb = null;
}
Hide(true);
}
}
