/*
 * Fills one row of a VIP level table from the model for a single level. _revampLayout picks
 * between two layouts. The revamp layout shows three benefit values and, for the player's current
 * level, lights a background in the level colour and wraps the texts in that level's text colour.
 * The older layout shows seven benefits and marks the current and next level with a label and
 * their own background. Nothing here turns those markers off again, so a row is meant to be filled
 * once.
 */
using UnityEngine;
using UnityEngine.UI;

public class VipLevelInfoPrefab : MonoBehaviour
{
    public Image _crownImage;
    public TextBoxProxy _levelNameText;
    public TextBoxProxy _coinPackageMultiplierText;
    public TextBoxProxy _dailyGiftMultiplierText;
    public TextBoxProxy _vipPointMultiplierText;
    public TextBoxProxy _xpPointMultiplierText;
    public TextBoxProxy _bonusKeysUnlockedText;
    public TextBoxProxy _vipSupportText;
    public TextBoxProxy _currentOrNextVipLevelText;
    public GameObject _currentVipLevelBackground;
    public GameObject _nextVipLevelBackground;
    public bool _revampLayout;
    public Image _bgColor;

    public void SetVipLevelInfoPrefab(VipManagerModel model, Sprite crownSprite, int level)
    {
        _crownImage.sprite = crownSprite;

        if (_revampLayout)
        {
            // The model's multiplier is a fraction of extra coins, so 0.25 is shown as "+25%".
            _coinPackageMultiplierText.text = "+" + (100 * model.GetCoinPackageMultiplierForVipLevel(level)) + "%";
            _vipPointMultiplierText.text = model.GetVipPointMultiplierForVipLevel(level) + "X";
            _dailyGiftMultiplierText.text = model.GetDailyGiftMultiplierForVipLevel(level) + "X";

            Color levelColor = VipManagerView.instance.GetColorForLevel(level);
            string textHex = VipManagerView.instance.GetTextColorHexForLevel(level);
            if (level == model.GetCurrentLevel())
            {
                _bgColor.color = levelColor;
                _bgColor.enabled = true;

                // The current row's colour tag gets "DC" appended to the view's hex. If that hex
                // has six digits, DC becomes the tag's alpha byte.
                _levelNameText.text = string.Format("<#{0}DC>{1}</color>", textHex, model.GetNameForVipLevel(level).ToUpper());
                // These wrap texts that were already set above, so they must run after those
                // assignments or the colour would be lost.
                _coinPackageMultiplierText.text = string.Format("<#{0}DC>{1}</color>", textHex, _coinPackageMultiplierText.text);
                _vipPointMultiplierText.text = string.Format("<#{0}DC>{1}</color>", textHex, _vipPointMultiplierText.text);
                _dailyGiftMultiplierText.text = string.Format("<#{0}DC>{1}</color>", textHex, _dailyGiftMultiplierText.text);
            }
            else
            {
                _levelNameText.text = string.Format("<#{0}>{1}</color>", textHex, model.GetNameForVipLevel(level).ToUpper());
            }
        }
        else
        {
            // The <sprite=0> tag draws the first sprite of the text's sprite asset two spaces
            // after the level name.
            _levelNameText.text = string.Format("{0}  <sprite=0>", model.GetNameForVipLevel(level));

            if (GameSettings.instance._isSlotsVacation)
            {
                // In slots vacation the full multiplier is shown instead of the bonus, so 0.25
                // reads "1.25x" rather than "+25%". string.Format here receives an already built
                // string with no placeholders.
                _coinPackageMultiplierText.text = string.Format((1f + model.GetCoinPackageMultiplierForVipLevel(level)) + "x");
            }
            else
            {
                _coinPackageMultiplierText.text = string.Format("+" + (100f * model.GetCoinPackageMultiplierForVipLevel(level)) + "%");
            }
            _vipPointMultiplierText.text = string.Format(model.GetVipPointMultiplierForVipLevel(level) + "x");
            _xpPointMultiplierText.text = string.Format(model.GetXpMultiplierForVipLevel(level) + "x");
            _vipSupportText.text = model.GetVipServiceForVipLevel(level) ? "Yes" : "No";
            _bonusKeysUnlockedText.text = model.GetBonusKeysForVipLevel(level).ToString();
            _dailyGiftMultiplierText.text = string.Format(model.GetDailyGiftMultiplierForVipLevel(level) + "x");

            // Only the current level and the one right after it get a label. Every other row keeps
            // the label and backgrounds as the prefab has them.
            if (level == model.GetCurrentLevel())
            {
                _currentOrNextVipLevelText.gameObject.SetActive(true);
                _currentOrNextVipLevelText.text = "Current VIP Level";
                _currentVipLevelBackground.gameObject.SetActive(true);
            }
            else if (level == model.GetCurrentLevel() + 1)
            {
                _currentOrNextVipLevelText.gameObject.SetActive(true);
                _currentOrNextVipLevelText.text = "Next VIP Level";
                _nextVipLevelBackground.gameObject.SetActive(true);
            }
        }
    }
}
