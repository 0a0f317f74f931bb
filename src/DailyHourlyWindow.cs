/*
 * Full-screen window that shows a daily or hourly bonus split into base, played-yesterday and VIP
 * amounts, then claims it. A caller hands the amounts to SetValues, which fills the texts, marks
 * and VIP art. It then either starts staggered slide-in tweens whose completions start coin
 * counters, or counts at once. Advance speeds the tweens up and calls CloseDailyHourlyWindow,
 * which claims through Bonus or DailyGiftController. CloseDHWindow is the finish callback: it
 * restores the music and credit bar and hides the window.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Holoville.HOTween;
using TMPro;
using UnityEngine.UI;

public class DailyHourlyWindow : FullScreenWindow
{
	/// <summary>
	/// When set, SetValues pins the character container near the left screen edge.
	/// </summary>
	[SerializeField] private bool _repositionTinkerbell = true;
	
	[SerializeField] private TextMeshProUGUI _dailyHourlyHeadingText;
	[SerializeField] private TextMeshProUGUI _returnHeadingText;
	[SerializeField] private TextMeshProUGUI _returnDetails;
	[SerializeField] private TextMeshProUGUI _vipDetails;
	[SerializeField] private TextMeshProUGUI _baseAmtText;
	[SerializeField] private TextMeshProUGUI _returnAmtText;
	[SerializeField] private TextMeshProUGUI _bonusAmtText;
	[SerializeField] private TextMeshProUGUI _totalText;
	[SerializeField] private TextMeshProUGUI _bonusTypeText;
	[SerializeField] private TextMeshProUGUI _vipText;
	
	[SerializeField] private Image _vipCrownImage;
	
	[SerializeField] private GameObject _returnCheckMark;
	[SerializeField] private GameObject _returnXMark;
	[SerializeField] private GameObject _hiddenReturn;
	[SerializeField] private GameObject _returnVFX;
	[SerializeField] private GameObject _hiddenBonus;
	[SerializeField] private GameObject _vipVFX;
	
	[SerializeField] private GameObject _collectButton;
	[SerializeField] private GameObject _dailyBonusBar;
	[SerializeField] private GameObject _playedYesterdayBar;
	[SerializeField] private GameObject _vipLevelBar;
	[SerializeField] private GameObject _totalBar;
	/// <summary>
	/// The text may hold either a "{0}" slot or a %MULTIPLIER% token; SetValues fills it with the
	/// returning multiplier.
	/// </summary>
	public string _returnText = "Play tomorrow to %MULTIPLIER% your Bonus!";
	public string _vipBonusText = "Level up VIP to MULTIPLY your Bonus!";
	
	[SerializeField] private Transform _coinSpew;
	[SerializeField] private Transform _rightContainer;
	[SerializeField] private Transform _leftContainter;
	
	/// <summary>
	/// These amounts are kept so the tween completions can start their counters later; _totalAmt is
	/// the sum of the other three.
	/// </summary>
	private float _baseAmt;
	private float _bonusAmt;
	private float _returnAmt;
	private float _totalAmt;
	[SerializeField]private GameObject _tinkerBellContainer;
	
	private bool _isHourly;
	/// <summary>
	/// Set once a claim has started, so later close requests and Advance calls do not claim again.
	/// </summary>
	private bool _isClosing;
	/// <summary>
	/// After a fast completion, the whoosh sounds in the tween start callbacks are skipped.
	/// </summary>
	private bool _isFastComplete;
	
	private AudioPlayerGlobalAudio _globalAudio;
	
	/// <summary>
	/// StartAnimations fills this list; CompleteAnimations replays and empties it.
	/// </summary>
	private List<Tweener> _tweens;
	
	/// <summary>
	/// Active while the intro animation runs, and hidden when the collect button tween finishes or
	/// when animation is off.
	/// </summary>
	[SerializeField] private Button _clickListener;
	
	public Material _highlightMaterial;
	
     
	public static DailyHourlyWindow instance = null;
	
	/// <summary>
	/// Sets the static instance before base setup. Opening the window plays the trigger sound and
	/// replaces lobby ambience with the bonus music.
	/// </summary>
	public override void Awake()
	{
        instance = this;
		base.Awake();

        _globalAudio = AudioPlayer.instance._globalAudio;

        AudioPlayer.instance.PlaySoundEffect(_globalAudio._dailyBonusTrigger, 0, 1, null, null, 0, 1, 0, null,
            AudioPlayer.SoundGroup.Important);
		
		UiManager.instance.StopLobbyAmbience();
		MusicController.instance.Play(_globalAudio._dailyBonusMusic, false);  // daily bonus has its own music
	}
	
	public override void Start()
	{
		base.Start();
		
		DoneLoading();
	}
	
	/// <summary>
	/// Must be called after the window exists, since it fills the texts and starts either the
	/// tweens or the counters.
	/// </summary>
	public void SetValues(float baseAmt, float bonusAmt, float returnAmt, bool isHourly)
	{
		_baseAmt = baseAmt;
		_bonusAmt = bonusAmt;
		_returnAmt = returnAmt;
		
		_totalAmt = baseAmt + bonusAmt + returnAmt;
		
		// Places the window at a fixed local position and full scale regardless of where it was
		// created.
		transform.localPosition = new Vector3(512.8f, 267f, 0);
		transform.localScale = Vector3.one;
		
		// For a daily bonus, the authored heading and type texts are left unchanged.
		if(isHourly)
		{
			_isHourly = true;
			_dailyHourlyHeadingText.text = "HOURLY BONUS!";
            _bonusTypeText.text = "Hourly Bonus";
		}
		
		// A VIP level above 0 shows the level name and crown. Otherwise a hint replaces the VIP
		// section and its effect is turned off.
		if(Brain.instance._vipManagerModel.GetCurrentLevel() > 0)
		{
			_vipText.text = "VIP " + Brain.instance._vipManagerModel.GetCurrentVipLevelName();
			_vipCrownImage.sprite = VipManagerView.instance.GetBigSpriteForVipLevel(Brain.instance._vipManagerModel.GetCurrentLevel());
		}
		else
		{
			if(_vipDetails != null)
			{
				_vipDetails.text = SetHighlightColors(_vipBonusText);
			}
			_hiddenBonus.SetActive(true);
			if(_vipVFX != null)
			{
				_vipVFX.SetActive(false);
			}
		}
		
		// A zero returning amount means the player did not play yesterday. The hint text and X
		// mark are shown instead of the checkmark.
		if(Mathf.Approximately(returnAmt, 0))
		{
			if(_returnDetails != null && TuningDataManager._data != null)
			{
				float returnMul = TuningDataManager._data.dailyReturningMultiplier;
				string tmpText = string.Empty;
				
				// With a multiplier of 2, "{0}" becomes "2x" and %MULTIPLIER% becomes "DOUBLE".
				// With 3, %MULTIPLIER% becomes "3x". A text with neither leaves the details empty.
				if(_returnText.Contains("{0}"))
				{
					tmpText = string.Format(_returnText, (returnMul.ToString("N0") + "x"));
				}
				else if(_returnText.Contains("%MULTIPLIER"))
				{
					if(Mathf.Approximately(returnMul, 2))
					{
						tmpText = _returnText.Replace("%MULTIPLIER%", "DOUBLE");
					}
					else
					{
						tmpText = _returnText.Replace("%MULTIPLIER%", returnMul.ToString("N0") + "x");
					}
				}
				
				_returnDetails.text = SetHighlightColors(tmpText);
			}
			_hiddenReturn.SetActive(true);
			if(_returnHeadingText != null)
			{
				_returnHeadingText.text = string.Empty;
			}
			if(_returnXMark != null)
			{
				_returnXMark.SetActive(true);
			}
			if(_returnVFX != null)
			{
				_returnVFX.SetActive(false);
			}
		}
		else
		{
			if(_returnCheckMark != null)
			{
				_returnCheckMark.SetActive(true);
			}
		}

        if (_repositionTinkerbell) {
            var tinkerBellContainerRT = _tinkerBellContainer.GetComponent<RectTransform>();
            // The x position is measured from the screen centre. For a screen width of 1024, x =
            // −512 + 140 = −372.
            tinkerBellContainerRT.anchoredPosition = new Vector2( (-Brain._screenWidth * 0.5f) + 140,
                tinkerBellContainerRT.anchoredPosition.y );
        }

		if(GameSettings.instance._dailyBonusAnimate)
		{
			StartAnimations();
		}
		else
		{
			// Without animation, all four counters start at once, both containers drop by 117, and
			// the click listener is hidden.
			StartCountingCoins(_baseAmtText, _baseAmt);
			StartCountingCoins(_bonusAmtText, bonusAmt);
			StartCountingCoins(_returnAmtText, returnAmt);
			StartCountingCoins(_totalText, _totalAmt);
			
			if(_rightContainer != null)
			{
				_rightContainer.position = new Vector3(_rightContainer.position.x, _rightContainer.position.y-117f, _rightContainer.position.z);
			}
			
			if(_leftContainter != null)
			{
				_leftContainter.position = new Vector3(_leftContainter.position.x, _leftContainter.position.y-117f, _leftContainter.position.z);
			}
			
			_clickListener.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Turns &lt;highlight&gt; tags into TextMeshPro colour tags using the material's face colour.
	/// For example, r=1, g=0.5, b=0 gives &lt;#FF8000&gt;. Without a material, the text is returned
	/// with its tags unchanged.
	/// </summary>
	private string SetHighlightColors(string rawText)
	{
		if(_highlightMaterial != null)
		{
			Color col = _highlightMaterial.GetColor(ShaderUtilities.ID_FaceColor);
			string hex = Mathf.RoundToInt(255 * col.r).ToString("X2") + Mathf.RoundToInt(255 * col.g).ToString("X2") + Mathf.RoundToInt(255 * col.b).ToString("X2");
			
			string tmpText = rawText.Replace("<highlight>", "<#" + hex + ">").Replace("</highlight>", "</color>");
			
			return tmpText;
		}
		else
		{
			return rawText;
		}
	}
	
	/// <summary>
	/// Each From tween starts at an offset position and moves back to where the element was placed.
	/// Start delays are staggered at 0.5, 0.75, 1 and 1.25. Each bar stays hidden until its tween
	/// starts, and each bar's completion starts that bar's coin counter.
	/// </summary>
	private void StartAnimations()
	{
		_clickListener.gameObject.SetActive(true);
		
		_collectButton.SetActive(false);
		_tweens = new List<Tweener>();
		_tweens.Add( HOTween.From(_collectButton.transform, 1f, new TweenParms()
			.Prop("position", new Vector3(_collectButton.transform.position.x, _collectButton.transform.position.y - 300f, _collectButton.transform.position.z))
			.Delay(1.25f)
		    .OnComplete(()=>{_clickListener.gameObject.SetActive(false);})
			.OnStart(()=>{
                // Tween callbacks can run after the window is destroyed, so they bail out instead
                // of touching missing objects.
                if (this == null || _collectButton == null) { return; }

                _collectButton.SetActive(true); }
            )
			) );
		
		_tweens.Add( HOTween.From(_dailyHourlyHeadingText.transform, 1f, new TweenParms()
			.Prop("position", new Vector3(_dailyHourlyHeadingText.transform.position.x, _dailyHourlyHeadingText.transform.position.y + 450f, _dailyHourlyHeadingText.transform.position.z))
			.Ease(EaseType.EaseOutBack, 0.8f)
			) );
		
		_tinkerBellContainer.SetActive(false);
		_tweens.Add( HOTween.From(_tinkerBellContainer.transform, 1f, new TweenParms()
			.Prop("position", new Vector3(_tinkerBellContainer.transform.position.x - 500f, _tinkerBellContainer.transform.position.y, _tinkerBellContainer.transform.position.z))
			.Delay(0.5f)
			.Ease(EaseType.EaseOutQuad)
			.OnStart(()=>{
                if (this == null || _tinkerBellContainer == null) { return; }
                
                _tinkerBellContainer.SetActive(true); }
            )
			) );

		_dailyBonusBar.SetActive(false);
		_tweens.Add( HOTween.From(_dailyBonusBar.transform, 1f, new TweenParms()
			.Prop("position", new Vector3(Screen.width + 800, _dailyBonusBar.transform.position.y, _dailyBonusBar.transform.position.z))
			.Delay(0.5f)
			.Ease(EaseType.EaseOutBack, 1f)
			.OnStart(()=>{
                if (this == null || _dailyBonusBar == null) { return; }

                _dailyBonusBar.SetActive(true);
						if(_isFastComplete == false)
						{
							AudioPlayer.instance.PlaySoundEffect(_globalAudio._dailyBonusWooshWins[0], 0, 1, null, null, 0, 1, 0, null,
                                AudioPlayer.SoundGroup.Important);
						}
			})
			.OnComplete(()=>{StartCountingCoins(_baseAmtText, _baseAmt);})
			) );
		
		_playedYesterdayBar.SetActive(false);
		_tweens.Add( HOTween.From(_playedYesterdayBar.transform, 1f, new TweenParms()
			.Prop("position", new Vector3(Screen.width + 800, _playedYesterdayBar.transform.position.y, _playedYesterdayBar.transform.position.z))
			.Delay(0.75f)
			.Ease(EaseType.EaseOutBack, 1f)
			.OnStart(()=>{
                if (this == null || _playedYesterdayBar == null) { return; }

                _playedYesterdayBar.SetActive(true);
					if(_isFastComplete == false)
					{
					// The failure whoosh plays when there is no returning bonus; the VIP bar below
					// uses the same rule for level 0.
					if(_returnAmt == 0)
					{
						AudioPlayer.instance.PlaySoundEffect(_globalAudio._dailyBonusWooshFail, 0, 1, null, null, 0, 1, 0, null,
						AudioPlayer.SoundGroup.Important);
					}
					else
					{
						AudioPlayer.instance.PlaySoundEffect(_globalAudio._dailyBonusWooshWins[1], 0, 1, null, null, 0, 1, 0, null,
                                                             AudioPlayer.SoundGroup.Important);
					}
					}
			})
			.OnComplete(()=>{StartCountingCoins(_returnAmtText, _returnAmt);})
			) );
		
		_vipLevelBar.SetActive(false);
		_tweens.Add( HOTween.From(_vipLevelBar.transform, 1f, new TweenParms()
			.Prop("position", new Vector3(Screen.width + 800, _vipLevelBar.transform.position.y, _vipLevelBar.transform.position.z))
			.Delay(1f)
			.Ease(EaseType.EaseOutBack, 1f)
			.OnStart(()=>{
                if (this == null || _vipLevelBar == null) { return; }

                _vipLevelBar.SetActive(true);
					if(_isFastComplete == false)
					{
					if(Brain.instance._vipManagerModel.GetCurrentLevel() == 0)
					{
						AudioPlayer.instance.PlaySoundEffect(_globalAudio._dailyBonusWooshFail, 0, 1, null, null, 0, 1, 0, null,
                                                             AudioPlayer.SoundGroup.Important);
					}
					else
					{
						AudioPlayer.instance.PlaySoundEffect(_globalAudio._dailyBonusWooshWins[2], 0, 1, null, null, 0, 1, 0, null,
                                                             AudioPlayer.SoundGroup.Important);
					}
					}
			})
			.OnComplete(()=>{StartCountingCoins(_bonusAmtText, _bonusAmt);})
			) );
		
		_totalBar.SetActive(false);
		_tweens.Add( HOTween.From(_totalBar.transform, 1f, new TweenParms()
			.Prop("position", new Vector3(Screen.width + 800, _totalBar.transform.position.y, _totalBar.transform.position.z))
			.Delay(1.25f)
			.Ease(EaseType.EaseOutBack, 1f)
			.OnStart(()=>{
                if (this == null || _totalBar == null) { return; }

                _totalBar.SetActive(true);
					if(_isFastComplete == false)
					{
						AudioPlayer.instance.PlaySoundEffect(_globalAudio._dailyBonusWooshTotal, 0, 1, null, null, 0, 1, 0, null,
                                                             AudioPlayer.SoundGroup.Important);
					}
			})
			.OnComplete(()=>{StartCountingCoins(_totalText, _totalAmt);})
			) );
	}
	
	/// <summary>
	/// Replays every tween at 1.5× speed and empties the list, so a second call does nothing.
	/// _isFastComplete is set only when tweens existed.
	/// </summary>
	public void CompleteAnimations()
	{
		if(_tweens != null)
		{
			_tweens.ForEach(delegate(Tweener tween)
			{
				tween.timeScale = 1.5f;
				tween.Play(true);
			});
			_tweens.Clear();
			
			_isFastComplete = true;
		}
	}
	
	/// <summary>
	/// The hourly claim goes to Bonus and the daily claim to DailyGiftController, with
	/// CloseDHWindow as the finish callback. If the claim is refused, nothing is marked and a later
	/// call can try again.
	/// </summary>
	public void CloseDailyHourlyWindow()
	{
		if(!_isClosing)
		{
			// if is not claiming already
			bool isClaiming = false;
			if(_isHourly)
			{
				isClaiming |= Bonus.instance.GetBonus(_coinSpew, CoinSpewType.Normal, CloseDHWindow);
			}
			else
			{
				isClaiming |= DailyGiftController.instance.GetGift(_coinSpew, CoinSpewType.Normal, CloseDHWindow);
			}
			
			if(isClaiming)
			{
				// In the non-classic mode the credit balance is moved to the top while coins fly
				// in; CloseDHWindow puts it back.
				if (!GameSettings.instance._isClassic) {
					LobbyTopBar.instance.MoveCreditBalanceToTop();
				}

				_isClosing = true;
				
				AudioPlayer.instance.PlaySoundEffect(_globalAudio._dailyBonusCollect, 0, 1, null, null, 0, 1, 0, null,
                    AudioPlayer.SoundGroup.Important);
			}
		}
		else
		{
			FC.Debug.Log("DailyHourlyWindow: Already closing!");
		}

    }
	
	/// <summary>
	/// Runs only after the claim's coin effects have finished.
	/// </summary>
	private void CloseDHWindow()
	{
		AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._menuSlideClosedOut, 0, 1, null, null, 0, 1, 0, null,
            AudioPlayer.SoundGroup.Important);
		UiManager.instance.PlayFirstMusic();
		if (!GameSettings.instance._isClassic) {
			LobbyTopBar.instance.RestoreCreditBalance();
		}

		Hide();
	}
	
	private void StartCountingCoins(TextMeshProUGUI text, float maxAmt, float delay = 0)
	{
		// Each call adds a new counter component to the text's object.
		BonusAmountCounter c = text.gameObject.AddComponent<BonusAmountCounter>();
		c.StartCounting(maxAmt, delay);
	}

    /// <summary>
    /// The first Advance finishes the animations and starts the claim. Once the window is closing,
    /// Advance falls through to the base behaviour.
    /// </summary>
    protected override bool Advance()
    {
        if(!_isClosing)
        {
            CompleteAnimations();
            CloseDailyHourlyWindow();

            return true;  // advanced
        }

        return base.Advance();
    }
}
