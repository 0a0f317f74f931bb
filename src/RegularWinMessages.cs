using System.Collections;
using UnityEngine;

/// <summary>
/// The floating win texts over the machine and the windows: a win amount ("+1,234") that shows
/// for a while and drifts, and a short random cheer ("NICE WIN!") for ordinary wins. One instance
/// lives at a time; the slot machine instantiates it from its prefab.
/// </summary>
public class RegularWinMessages : MonoBehaviour
{
	public static RegularWinMessages instance;

	public TextBoxProxy _winText;
	public TextBoxProxy _messageText;
	public string[] _messages = new string[] { "NICE WIN!", "GREAT!", "WAY TO GO!", "AWESOME!", "SWEET!" };
	public float _messageTime = 1.5f;
	/// <summary>
	/// How far the amount drifts over its show time when the caller gives no offset.
	/// </summary>
	public Vector3 _drift = new Vector3(0f, 60f, 0f);

	private Transform _winTransform;
	private Vector3 _winHomePosition;
	private Vector3 _winHomeScale;
	private Coroutine _winCor;
	private Coroutine _messageCor;

	private void Awake()
	{
		instance = this;

		_winTransform = _winText.transform;
		_winHomePosition = _winTransform.position;
		_winHomeScale = _winTransform.localScale;

		_winText.gameObject.SetActive(false);
		_messageText.gameObject.SetActive(false);
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	#region Win amount

	/// <summary>
	/// Shows the amount where the prefab placed it, for time seconds, at scale times its size.
	/// </summary>
	public void ShowWinAmount(double amount, float time, float scale = 1f)
	{
		ShowWinAmountAt(amount, _winHomePosition, _drift, time, scale);
	}

	/// <summary>
	/// Shows the amount at a world position, for time seconds, at scale times its size.
	/// </summary>
	public void ShowWinAmount(double amount, Vector3 position, float time, float scale = 1f)
	{
		ShowWinAmountAt(amount, position, _drift, time, scale);
	}

	/// <summary>
	/// Shows the amount at a world position; over time seconds it drifts by offset.
	/// </summary>
	public void ShowWinAmount(double amount, Vector3 position, Vector3 offset, float time)
	{
		ShowWinAmountAt(amount, position, offset, time, 1f);
	}

	private void ShowWinAmountAt(double amount, Vector3 position, Vector3 drift, float time, float scale)
	{
		// A new amount replaces the one on screen at once.
		if (_winCor != null)
		{
			StopCoroutine(_winCor);
		}
		_winText.text = "+" + amount.ToString("N0");
		_winTransform.localScale = _winHomeScale * scale;
		_winTransform.position = position;
		_winText.gameObject.SetActive(true);
		_winCor = StartCoroutine(WinAmountCor(position, drift, time));
	}

	private IEnumerator WinAmountCor(Vector3 start, Vector3 drift, float time)
	{
		float elapsed = 0f;
		while (elapsed < time)
		{
			_winTransform.position = start + drift * (elapsed / time);
			yield return null;
			elapsed += Time.deltaTime;
		}
		_winText.gameObject.SetActive(false);
		_winTransform.localScale = _winHomeScale;
		_winCor = null;
	}

	#endregion

	#region Random message

	/// <summary>
	/// Shows one of _messages, picked at random, for _messageTime seconds.
	/// </summary>
	public void ShowRandom()
	{
		if (_messages.Length == 0)
		{
			return;
		}

		if (_messageCor != null)
		{
			StopCoroutine(_messageCor);
		}
		_messageText.text = _messages[Random.Range(0, _messages.Length)];
		_messageText.gameObject.SetActive(true);
		_messageCor = StartCoroutine(MessageCor());
	}

	private IEnumerator MessageCor()
	{
		yield return new WaitForSeconds(_messageTime);
		_messageText.gameObject.SetActive(false);
		_messageCor = null;
	}

	#endregion
}
