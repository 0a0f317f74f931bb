/*
 * Sets up a lobby card for a tournament. It toggles the progressive display and moves the top sign
 * between two configured heights. The first time the card is progressive, it loads a jackpot
 * counter asynchronously, parents it under the display and registers it with the counter manager.
 */
using UnityEngine;
using FC;
using Debug = FC.Debug;

[ExecuteInEditMode]
public class ThemeSelectorCard : MonoBehaviour {
    public FCSymbolMask _mask;
    public Transform _animationRoot;
	public Transform _border;
    public JackpotCounter _counterPrefab;
    public SkeletonAnimation _progressiveDisplay;
    public float _counterSpawnY;
    
    public Transform _topSign;
    public float _topSignY;
    public float _topSignProgressiveY;
    
    JackpotCounter _counter;

    public void SetProgressive(Tournament pt) {
        // A card missing any of these references is skipped; the error is logged only when a
        // tournament was passed in.
        if (_counterPrefab == null || _progressiveDisplay == null || _topSign == null) {
            if (pt != null) {
                Debug.LogError("ThemeSelectorCard.SetProgressive Error: something is null! " + gameObject.name + " not set up properly");
            }
            return;
        }
        
        bool isProgressive = (pt != null && pt.IsProgressiveTournament());
        
        _progressiveDisplay.gameObject.SetActive(isProgressive);
        _progressiveDisplay.enabled = isProgressive;
        
        Vector3 pos = _topSign.localPosition;
        pos.y = isProgressive ? _topSignProgressiveY : _topSignY;
        _topSign.localPosition = pos;	

        // _counter stays null until the async load finishes, so a second call made before then can
        // start another load.
        if (isProgressive && _counter == null) {
            if (!string.IsNullOrEmpty(GameSettings.instance._footprint.lobbyProggressiveCounter)) {
                UiManager.instance.AsyncInstantiate<JackpotCounter>(GameSettings.instance._footprint.lobbyProggressiveCounter, counter => {
                    // The card can be destroyed before the load completes; Unity's overloaded null
                    // check detects this, and the loaded counter is passed to Destroy instead of
                    // being used.
                    if (this == null || gameObject == null || _progressiveDisplay == null || _progressiveDisplay.transform == null) {
                        Destroy(counter);
                        return;
                    }

                    _counter = counter;

                    _counter.transform.SetParent(_progressiveDisplay.transform, false);
                    _counter.transform.localPosition = new Vector3(0f, _counterSpawnY, -10f);

                    JackpotCounterManager.instance.SetCounter(pt, _counter);
                }, true);
            }
        }
        
    }
}
