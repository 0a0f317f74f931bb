/*
 * A full-screen window that lists every VIP level and the player's progress toward the next one.
 * Awake registers the static instance, points the canvas at the UI camera and records the progress
 * bar's full width. BeforeShow then builds one info row per level, fills the progress texts, badge
 * and banner from the model and view singletons, and starts a coroutine that scrolls the list
 * after layout has run. The progress bar is drawn by scaling the width recorded in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using System.Collections;

public class VipMainWindow : FullScreenWindow
{
    /// <summary>
    /// The fill image's width as laid out in the prefab. It is the 100% length that progress is
    /// scaled against.
    /// </summary>
    private float _progressBarFilledLength;
    public Image _progressBarFill;
    public TextBoxProxy _vipPointsAmount;
    public TextBoxProxy _vipPointsPercent;
    public TextBoxProxy _vipCurrentPoints;
    public TextBoxProxy _vipLevelName;
    public Image _vipBadge;
    public Image _banner;
    [SerializeField] public MaxVipEnabledState[] _maxLevelEnabledState;
    [System.Serializable]
    public struct MaxVipEnabledState
    {
        public GameObject _gameObject;
        public bool _enabled;
    }

    public VipLevelInfoPrefab _levelInfoPrefab;
    public LayoutGroup _vipLevelInfoLayoutGroup;
    public ScrollRect _vipLevelInfoScrollRect;
    public Canvas _canvas;

    public static VipMainWindow instance;

    public override void Awake()
    {
        instance = this;
        base.Awake();
        if (_canvas != null)
        {
            _canvas.worldCamera = CameraLocator.instance._ui;
        }

        if(_progressBarFill != null)
        {
            // This is read in Awake, before BeforeShow resizes the fill; read later, it would
            // return a resized width instead of the full one.
            _progressBarFilledLength = _progressBarFill.rectTransform.sizeDelta.x;
        }
    }

    public override void Start()
	{
        base.Start();
        DoneLoading();
    }

    protected override void AfterShow()
    {
        if (_shown)
        {
        }
    }

    /// <summary>
    /// Flip is set as this window's outgoing transition before Hide, matching the flip passed to
    /// the coin store so both use the same animation.
    /// </summary>
    public void FlipToCoinsStore()
    {
        _transitionOut = TransitionType.flip;
        Hide();
        UiManager.instance.ShowIAPScreenInternal(TransitionType.flip);         
    }

    protected override void BeforeShow()
    {
        base.BeforeShow();

        VipManagerModel vipManagerModel = Brain.instance._vipManagerModel;
        VipManagerView vipManagerView = VipManagerView.instance;

        int maxLevel = vipManagerModel.GetMaxLevel();
        int currentLevel = vipManagerModel.GetCurrentLevel();

        // Rows are created from maxLevel down to 0, so the highest level comes first in the layout
        // group. With maxLevel 7 that makes eight rows.
        for (int i = maxLevel; i >= 0; i--)
        {
            var prefab = _levelInfoPrefab;
            // A VIP row prefab set in the game's footprint settings replaces the window's own
            // prefab.
            if (GameSettings.instance._footprint._vipLevelInfoPrefab != null)
            {
                prefab = GameSettings.instance._footprint._vipLevelInfoPrefab;
            }

            VipLevelInfoPrefab newInfoLevel = Instantiate(prefab);

            newInfoLevel.SetVipLevelInfoPrefab(vipManagerModel, vipManagerView.GetBigSpriteForVipLevel(i), i);
            if (_vipLevelInfoLayoutGroup != null)
            {
                // Passing false keeps the row's local layout values instead of its world position,
                // and the scale is reset to one under the new parent.
                newInfoLevel.transform.SetParent(_vipLevelInfoLayoutGroup.transform, false);
                newInfoLevel.transform.localScale = Vector3.one;
            }
            else 
            {
                FC.Debug.LogError("Layout group not set.");
            }
        }

        // The levels are passed as floats so that currentLevel / maxLevel in the coroutine divides
        // as floats and not as integers.
        StartCoroutine(ScrollToRightPosition(currentLevel, maxLevel));
        
        float currentPoints = vipManagerModel.GetCurrentPointsForLevel();
        float requiredPoints = vipManagerModel.GetPointsForNextLevel();
        // For example, 250 of 1000 points gives 0.25, which is shown as 25% and fills a quarter of
        // the bar.
        float currentPointsProgressPercent = (float)currentPoints / (float)requiredPoints;

        if (_vipPointsPercent != null)
        {
            // Above 0.99 the text reads 99%, so 100% is never shown below the next level. Any
            // positive amount under 1% reads 1%, and exactly zero falls through to 0%.
            if (currentPointsProgressPercent > 0.99f)
            {
                _vipPointsPercent.text = "99%";
            }
            else if (currentPointsProgressPercent < 0.01f && currentPointsProgressPercent > 0f)
            {
                _vipPointsPercent.text = "1%";
            }
            else
            {
                _vipPointsPercent.text = Mathf.RoundToInt(currentPointsProgressPercent * 100f).ToString("N0") + "%";
            }
        }

        if (_progressBarFill != null)
        {
            // At max level the bar is full and both texts are replaced, overwriting the percent
            // set above.
            if (currentLevel == vipManagerModel.GetMaxLevel())
            {
                _progressBarFill.rectTransform.sizeDelta = new Vector2(_progressBarFilledLength, _progressBarFill.rectTransform.sizeDelta.y);
                _vipPointsAmount.text = string.Format("MAX VIP level");
                _vipPointsPercent.text = string.Format("MAX");
            }
            else
            {
                float progress = currentPointsProgressPercent * _progressBarFilledLength;

                // The bar is never drawn shorter than 10% of its full width. With a full width of
                // 400 and 5% progress, it is 40 wide, not 20.
                if (progress < _progressBarFilledLength * 0.1f)
                {
                    _progressBarFill.rectTransform.sizeDelta = new Vector2(_progressBarFilledLength * 0.1f, _progressBarFill.rectTransform.sizeDelta.y);
                }
                else
                {
                    _progressBarFill.rectTransform.sizeDelta = new Vector2(progress, _progressBarFill.rectTransform.sizeDelta.y);
                }

                _vipPointsAmount.text = string.Format("{0} to next VIP level", (requiredPoints - currentPoints).ToString("N0"));
            }
        }
        else
        {
            // Without a progress bar only the remaining point count is shown, and there is no
            // max-level text.
            _vipPointsAmount.text = (requiredPoints - currentPoints).ToString("N0");
        }

        if(_vipCurrentPoints != null)
        {
            _vipCurrentPoints.text = vipManagerModel.GetTotalPoints().ToString("N0") + " VIP POINTS";
        }

        if (_vipLevelName != null)
        {
            _vipLevelName.text = vipManagerModel.GetNameForVipLevel(currentLevel).ToUpper();
        }

        if (_vipBadge != null)
        {
            _vipBadge.sprite = vipManagerView.GetBigSpriteForVipLevel(currentLevel);
        }

        // This recolours _vipLevelName, which was set from the current level above, so it must run
        // after that assignment. It wraps the upper-cased name in the level's colour tag with DC
        // appended.
        if (_banner != null)
        {
            _vipLevelName.text = string.Format("<#{0}DC>{1}</color>", VipManagerView.instance.GetTextColorHexForLevel(currentLevel), _vipLevelName.text);
            _banner.sprite = vipManagerView.GetBorderSprite(currentLevel);
        }
    }

    private IEnumerator ScrollToRightPosition(float currentLevel, float maxLevel)
    {
        if (_vipLevelInfoScrollRect == null)
        {
            yield break;
        }

        // Waits one frame so the layout group has placed the rows just added before the scroll
        // position is applied.
        yield return null;
        // A normalized position of 0 is the bottom, where level 0 sits, so level 2 of 10 gives
        // 0.2. From level 5 up, the list is scrolled to the top, where the highest levels are.
        if(currentLevel < 5)
        {
            _vipLevelInfoScrollRect.verticalNormalizedPosition = currentLevel / maxLevel;
        }
        else
        {
            _vipLevelInfoScrollRect.verticalNormalizedPosition = 1;
        }
    }

    protected override void BeforeClose()
    {
        base.BeforeClose();
    }
}
