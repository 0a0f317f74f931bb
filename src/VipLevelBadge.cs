/*
 * Shows a VIP level's big sprite and upper-cased name on a badge. Start launches a coroutine that
 * waits frame by frame until the VIP view singleton exists, because the sprite lookup needs it.
 * Only then, if _autoSet is on, it fills the badge with the current level and subscribes to
 * level-up events.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class VipLevelBadge : MonoBehaviour
{
    public Image _vipLevelImage;
    public TextBoxProxy _vipLevelText;

    public bool _autoSet;

    private void Start()
    {
        StartCoroutine(WaitForLoaded());
    }

    private void OnDestroy()
    {
        // The Brain singleton is checked because it may already be null when this badge is
        // destroyed, and unsubscribing would then throw.
        if (Brain.instance != null)
        {
            Brain.instance._vipManagerModel._onVipLevelUp -= OnVipLevelUp;
        }
    }

    /// <summary>
    /// The diff argument is ignored; the badge always redraws from the model's current level, so
    /// several level-ups in a row still end on the right level.
    /// </summary>
    private void OnVipLevelUp(int diff)
    {
        SetVipLevelBadge(Brain.instance._vipManagerModel.GetCurrentLevel());
    }

    private IEnumerator WaitForLoaded()
    {
        while(VipManagerView.instance==null)
            yield return 1;

        if (_autoSet)
        {
            SetVipLevelBadge(Brain.instance._vipManagerModel.GetCurrentLevel());
            
            // The handler is removed in OnDestroy, so it fires once per level-up for every
            // live badge that subscribed.
            Brain.instance._vipManagerModel._onVipLevelUp += OnVipLevelUp;
        }
    }

    public void SetVipLevelBadge(int level)
    {
        _vipLevelImage.sprite = VipManagerView.instance.GetBigSpriteForVipLevel(level);

        if(_vipLevelText != null)
        {
            _vipLevelText.text = Brain.instance._vipManagerModel.GetNameForVipLevel(level).ToUpper();
        }
    }
}
