using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The full-width banners over the machine: big wins, the free-spins summary and custom messages
/// such as the free-spins start. Each banner is a copy of the current skin, labelled by the win
/// to wager ratio. While it shows, _isBlockingFlow holds the spin flow; a tap cuts it short and
/// sets _interrupted. _currentBigWin stays set until the banner has finished hiding.
/// </summary>
public class BigWinText : MonoBehaviour, IPointerClickHandler
{
	public static BigWinText instance;

	/// <summary>
	/// A banner on screen, or waiting for its delay: a text banner (_message) or an amount banner
	/// (a big win or the free-spins summary).
	/// </summary>
	public class CustomBigWin
	{
		/// <summary>
		/// A text banner: _message shows for _message1Time, then _rotatorText (the call to tap)
		/// for _message2Time.
		/// </summary>
		public class Message
		{
			/// <summary>
			/// What the banner announces.
			/// </summary>
			public enum Source
			{
				FreeSpinsStart
			}

			public string _message;
			public string _rotatorText = string.Empty;
			public Source _source;
			public float _message1Time = 3f;
			public float _message2Time = 3f;

			public Message(string message)
			{
				_message = message;
			}
		}

		public Message _message;
		public double _amount;
		public bool _freeSpinsSummary;
		public BigWinTextSkin _banner;
	}

	public Camera _bigTextCamera;
	public Transform _bannerRoot;
	public FCSoundClip _bigWinSound;
	/// <summary>
	/// How long a big-win or free-spins-summary banner stays unless tapped.
	/// </summary>
	public float _bigWinTime = 4f;
	public float _hideTime = 0.5f;

	public event Action<float> OnBigWinSoundStarted;
	public event Action OnBigWinSoundFinished;

	public BigWinTextSkin _customBigWinSkin { get; private set; }
	public CustomBigWin _currentBigWin { get; private set; }
	public bool _isBlockingFlow { get; private set; }
	public bool _interrupted { get; private set; }

	private Coroutine _showCor;
	private bool _soundActive;

	private void Awake()
	{
		instance = this;
	}

	#region Showing

	public void SetCustomBigWinSkin(BigWinTextSkin skin)
	{
		_customBigWinSkin = skin;
	}

	/// <summary>
	/// The big-win banner for a spin: the label comes from the payout to bet ratio.
	/// </summary>
	public void ShowBigWinBigWinCustom(SpinResultSummary summary)
	{
		Show(new CustomBigWin { _amount = summary._totalPayout }, 0f);
	}

	/// <summary>
	/// The banner at the end of free spins, with the total they paid.
	/// </summary>
	public void ShowFreeSpinsSummary(SpinResultSummary summary)
	{
		Show(new CustomBigWin { _amount = summary._totalPayout, _freeSpinsSummary = true }, 0f);
	}

	/// <summary>
	/// A text banner shown after delay seconds; the flow is held from now on.
	/// </summary>
	public void ShowCustomBanner(CustomBigWin.Message message, float delay)
	{
		Show(new CustomBigWin { _message = message }, delay);
	}

	private void Show(CustomBigWin bigWin, float delay)
	{
		if (_customBigWinSkin == null)
		{
			FC.Debug.LogError("BigWinText: no big win skin set, banner skipped");
			return;
		}

		// Only one banner at a time: a new one replaces the one on screen (or waiting).
		TakeDown();

		_currentBigWin = bigWin;
		_isBlockingFlow = true;
		_interrupted = false;
		_showCor = StartCoroutine(ShowCor(bigWin, delay));
	}

	private IEnumerator ShowCor(CustomBigWin bigWin, float delay)
	{
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}

		BigWinTextSkin banner = Instantiate(_customBigWinSkin);
		banner.transform.SetParent(_bannerRoot, false);
		banner.gameObject.SetActive(true);
		bigWin._banner = banner;

		CustomBigWin.Message message = bigWin._message;
		float showTime;
		if (message != null)
		{
			SelectLabel(banner, null);
			banner._creditText.text = string.Empty;
			banner._messageBox.text = message._message;
			showTime = message._message1Time + message._message2Time;
		}
		else
		{
			double wager = SlotMachine.instance._model._lastBetAmount;
			double ratio = wager > 0 ? bigWin._amount / wager : 0;
			bool summary = bigWin._freeSpinsSummary;
			SelectLabel(banner, summary ? banner.GetRangedFreeSpinsLabel(ratio) : banner.GetRangedLabel(ratio));

			// In the diamond tournament style the free-spins total is points, shown on the gem panel.
			if (summary && TournamentDataManager.instance.GuamStyleTournamentPoints())
			{
				banner.ShowBonusGems(bigWin._amount.ToString("N0"));
			}
			else
			{
				banner._creditText.text = bigWin._amount.ToString("N0");
			}

			showTime = _bigWinTime;
			_soundActive = true;
			if (OnBigWinSoundStarted != null)
			{
				OnBigWinSoundStarted(showTime);
			}
			AudioPlayer.instance.PlaySoundEffect(_bigWinSound, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
		}

		float elapsed = 0f;
		bool rotatorShown = false;
		while (elapsed < showTime && !_interrupted)
		{
			// The text banner switches to its call to tap after the first message time.
			if (!rotatorShown && message != null && elapsed >= message._message1Time && !string.IsNullOrEmpty(message._rotatorText))
			{
				banner._messageBox.text = message._rotatorText;
				rotatorShown = true;
			}
			yield return null;
			elapsed += Time.deltaTime;
		}

		// The flow goes on while the banner animates out; _currentBigWin clears once it is gone.
		foreach (BigWinTextTitle title in banner.GetComponentsInChildren<BigWinTextTitle>())
		{
			title.Hide();
		}
		foreach (BigWinTextOrnamentAnimator ornament in banner.GetComponentsInChildren<BigWinTextOrnamentAnimator>())
		{
			ornament.Hide();
		}
		_isBlockingFlow = false;
		FinishSound();

		yield return new WaitForSeconds(_hideTime);

		Destroy(banner.gameObject);
		_currentBigWin = null;
		_showCor = null;
	}

	/// <summary>
	/// Shows the chosen label (and its extra object) and hides the skin's other labels.
	/// </summary>
	private void SelectLabel(BigWinTextSkin banner, BigWinTextSkin.RangedLabel chosen)
	{
		// A label may be drawn by its instantiated object only, with no transform in the skin.
		foreach (BigWinTextSkin.RangedLabel label in banner._labels)
		{
			if (label._labelTransform != null)
			{
				label._labelTransform.gameObject.SetActive(label == chosen);
			}
		}
		foreach (BigWinTextSkin.RangedLabel label in banner._freeSpinsLabels)
		{
			if (label._labelTransform != null)
			{
				label._labelTransform.gameObject.SetActive(label == chosen);
			}
		}

		if (chosen != null && chosen._instantiatedObjectPrefab != null)
		{
			Transform extra = Instantiate(chosen._instantiatedObjectPrefab);
			extra.SetParent(banner.transform, false);
		}
	}

	#endregion

	#region Hiding

	/// <summary>
	/// Takes the banner down: it is removed at once and the flow is released. A free-spins start
	/// message still waiting for its delay stays: the free spins open their own windows (the pick)
	/// in the frame it is queued. animated is not used: every caller passes false.
	/// </summary>
	public void HideBigWinMessage(bool animated)
	{
		if (_currentBigWin != null && _currentBigWin._banner == null && _currentBigWin._message != null
			&& _currentBigWin._message._source == CustomBigWin.Message.Source.FreeSpinsStart)
		{
			return;
		}

		TakeDown();
	}

	private void TakeDown()
	{
		if (_currentBigWin == null)
		{
			return;
		}

		_interrupted = true;
		if (_showCor != null)
		{
			StopCoroutine(_showCor);
			_showCor = null;
		}
		if (_currentBigWin._banner != null)
		{
			Destroy(_currentBigWin._banner.gameObject);
		}
		_currentBigWin = null;
		_isBlockingFlow = false;
		FinishSound();
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (_isBlockingFlow)
		{
			_interrupted = true;
		}
	}

	private void FinishSound()
	{
		if (!_soundActive)
		{
			return;
		}
		_soundActive = false;
		if (OnBigWinSoundFinished != null)
		{
			OnBigWinSoundFinished();
		}
	}

	#endregion
}
