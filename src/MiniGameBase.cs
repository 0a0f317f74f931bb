using System.Collections;
using UnityEngine;

/// <summary>
/// Base of the bonus mini-games the slot machine instantiates from its theme. The game grows in
/// over _showTime, then AfterShow starts play. Winnings go into _totalCoinsCreditBalance as they
/// are won; EndGame pays that total into the player's credits and into the machine's bonus
/// winnings, counts the bonus game played, shrinks the game away and destroys it, which is what
/// the machine waits for.
/// </summary>
public abstract class MiniGameBase : MonoBehaviour
{
	/// <summary>
	/// The name the paytable shows for the bonus; empty means the theme's name.
	/// </summary>
	public string _name = string.Empty;
	public CreditBalance _totalCoinsCreditBalance;
	public float _showTime = 0.5f;

	protected bool _endingGame;

	protected virtual void Awake()
	{
	}

	protected virtual void Start()
	{
		StartCoroutine(ShowCor());
	}

	/// <summary>
	/// Called once the game is fully shown.
	/// </summary>
	protected virtual void AfterShow()
	{
	}

	private IEnumerator ShowCor()
	{
		yield return StartCoroutine(ScaleCor(0f, 1f));
		AfterShow();
	}

	/// <summary>
	/// Ends the game after delay seconds. Only the first call counts; later ones return at once.
	/// </summary>
	protected IEnumerator EndGame(float delay)
	{
		if (_endingGame)
		{
			yield break;
		}
		_endingGame = true;

		yield return new WaitForSeconds(delay);

		double total = _totalCoinsCreditBalance._actualCredits;
		FC.Debug.Log(string.Format("MiniGame {0} ended, won {1:N0}", _name, total));

		SlotMachine slotMachine = SlotMachine.instance;
		slotMachine._bonusGameWinnings += total;
		if (total > 0)
		{
			Brain.instance._credits.AddCredits(total, true);
		}
		Brain.instance._pd.bonusGamesPlayed++;
		Brain.instance._slotMachineModel.OnBonusGamePlayed(Brain.instance._pd.bonusGamesPlayed);
		if (slotMachine.OnEndMinigame != null)
		{
			slotMachine.OnEndMinigame(this, null);
		}

		yield return StartCoroutine(ScaleCor(1f, 0f));
		Destroy(gameObject);
	}

	private IEnumerator ScaleCor(float from, float to)
	{
		Transform t = transform;
		for (float elapsed = 0f; elapsed < _showTime; elapsed += Time.deltaTime)
		{
			t.localScale = Vector3.one * Mathf.Lerp(from, to, elapsed / _showTime);
			yield return null;
		}
		t.localScale = Vector3.one * to;
	}
}
