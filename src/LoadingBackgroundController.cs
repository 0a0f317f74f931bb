using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using com.adjust.sdk;

public class LoadingBackgroundController : MonoBehaviour {
	public static LoadingBackgroundController _instance;
	public Image _loadingBG;
	public Slider _progressBar;
	public Image _progressBarBackground;
	public Image _progressBarFill;
	private AsyncOperation _asyncOp;
	public float _fadeTime = 0.5f;
	public int _levelToLoad = 1;

	/// <summary>
	/// Adjust starts in Awake, so the attribution callback is registered before any level loads.
	/// </summary>
	void Awake()
	{
		_instance = this;

		Brain._gameStartLoadingTime = Time.time;


		var config = new AdjustConfig(
			"YOUR_ADJUST_APP_TOKEN",
			AdjustEnvironment.Production);

		config.setAttributionChangedDelegate(FCAttribution.AdjustAttributionCallback, "Adjust");
		
		Adjust.start(config);

	}

	void Start () {
		// Persists across the level load, so the background covers the new scene until
		// FadeBackground runs.
		DontDestroyOnLoad (this);

		StartCoroutine (LoadALevel(_levelToLoad));
	}

	void Update()
	{
		if (_asyncOp != null && !_asyncOp.isDone && _progressBar != null)
		{
			SetProgress(_asyncOp.progress);
		}
	}

	IEnumerator LoadALevel(int levelIndex)
	{
		// Waiting one frame lets the loading screen render before the load begins.
		yield return new WaitForEndOfFrame();

		_asyncOp = Application.LoadLevelAsync(levelIndex);


		yield return _asyncOp;
	}
	
	public void SetProgress(float progress)
	{
		if (_progressBar != null)
		{
			_progressBar.value = progress;
		}
	}

	public void FadeBackground()
	{
		StartCoroutine (FadeBackgroundCoroutine ());
	}
	
	IEnumerator FadeBackgroundCoroutine () {
		if (_loadingBG != null)
		{
			// Alpha drops by deltaTime/_fadeTime each frame. With 0.5 s at 60 fps that is about
			// 0.033 per frame, or about 30 frames.
			while (_loadingBG.color.a > 0) {
				Color tempColor = _loadingBG.color;
				tempColor.a -= (1f/_fadeTime) * Time.deltaTime;
				_loadingBG.color = tempColor;
				// The progress bar images take on the background's color.
				_progressBarBackground.color = tempColor;
				_progressBarFill.color = tempColor;
				yield return new WaitForEndOfFrame ();
			}
		}

		// Background can be removed now
		Destroy(gameObject);

		// Destroy is deferred to the end of the frame, so this call still runs.
		UiManager.instance.UnloadAssets(1f, true);
	}
}
