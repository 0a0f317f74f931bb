using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Counts a displayed credit value towards the actual one over time, one instance per balance type.
/// </summary>
public class CreditBalance : MonoBehaviour
{
public enum CreditBalanceType
{
TotalCredits, // manages a (free) player TotalCredits
LastWin,      // used to count up times, credits numbers, etc
               // on the money win screen
BetAmount,    // used to count up the number on the BET button
Other,        // Other purposes, uncounted
FreeSpin,    // this is the free spin credit bank
}

public CreditBalanceType _type;

public TextBoxProxy _textBox; // textfield to display the credits

public Transform _coinTarget; // target for scoops for spews

public float _uiUpdateTime; // how long it will take to animate from current amount to new amount

[HideInInspector] public double _displayedCredits;
[HideInInspector] public double _actualCredits;
[HideInInspector] public double _pendingCredits;
[HideInInspector] public bool _uiIsUpdating; // true until the displayed coins are counted up

[HideInInspector] public bool _uiUpdateForceStop;

[HideInInspector] public double _animStartCredits;

private string _preText = string.Empty;

// fit in width
public float _fitInWidth;
public Vector3 _maxSize;

public static CreditBalance instanceTotalCredits;
public static CreditBalance instanceLastWin;
public static CreditBalance instanceBetAmount;
public static CreditBalance instanceFreeSpin;

private void Awake()
{
switch(_type)
{
case CreditBalanceType.LastWin:
instanceLastWin = this;
break;
case CreditBalanceType.TotalCredits:
instanceTotalCredits = this;
// The total-credits view registers itself with the credit model, so Brain.instance must exist by
// Awake.
Brain.instance._credits._view = this;
break;
case CreditBalanceType.BetAmount:
instanceBetAmount = this;
break;
case CreditBalanceType.FreeSpin:
instanceFreeSpin = this;
break;
}
}

// use this for initialization
void Start () 
{
// Zero would divide by zero when working out the animation percent.
if(_uiUpdateTime == 0)
{
_uiUpdateTime = 1f;
}

if(_type == CreditBalanceType.TotalCredits)
{
if (DataPersister.instance == null)
{
// Polls once per frame until the persister exists, then waits for saved data before filling the
// total.
StartCoroutine(WaitForDataPersisterCor());
}
else
{
DataPersister.instance.AddOnDataLoadedCallback(LoadFromSavedData);
}
}
else
{
//start fresh
Reset();
}
}

private void OnDisable()
{
if (_uiIsUpdating)
{
// The count coroutine stops with the object, so end on the actual value.
_displayedCredits = _actualCredits;
_pendingCredits = 0;
_animStartCredits = 0;
_uiUpdateForceStop = false;
_uiIsUpdating = false;
UpdateUiText();
}
}

private IEnumerator WaitForDataPersisterCor()
{
while (DataPersister.instance == null)
{
yield return 1;
}
DataPersister.instance.AddOnDataLoadedCallback(LoadFromSavedData);
}

void LoadFromSavedData(PersistedData d)
{
//start fresh
Reset();	

switch(_type)
{
case CreditBalanceType.TotalCredits:
AddCredits(d.numCoins, true);
break;
}
}

// reset to 0
public void Reset()
{
_pendingCredits = 0;
_actualCredits = 0;
_displayedCredits = 0;
_uiIsUpdating = false;
_uiUpdateForceStop = false;
UpdateUiText();
}

// get the immediate credits
public double GetCredits()
{
return _actualCredits;
}

/// <summary>
/// Only for the total balance: when the displayed value is within 4 of the saved coin count, snaps
/// to it and clears pending. Returns whether it snapped.
/// </summary>
bool FixRounding()
{
if (this == instanceTotalCredits)
{
var diff = _displayedCredits - DataPersister.instance._data.numCoins;
if (diff >= -4 && diff <= 4)
{
_displayedCredits = DataPersister.instance._data.numCoins;

// Drops float noise, so 1234.00001 shows as 1234.
var roundDispCr = Mathf.RoundToInt((float)_displayedCredits);
if (Mathf.Approximately((float)_displayedCredits, roundDispCr))
{
_displayedCredits = roundDispCr;
}

_actualCredits = _displayedCredits;
_pendingCredits = 0;
return true;
}
}

return false;
}

// add to remaining credits
public void AddCredits(double amt, 
bool immediately = false, bool playCoinSounds = false, 
CreditBalanceModel.Giver giver = CreditBalanceModel.Giver.Normal, 
string preText = "", 
double betOverride = 0, 
float timeOverride = 0f)
{
_actualCredits += amt;
_preText = preText;

if (immediately)
{
// While a count is running, the new amount shifts that animation's start so the count ends on the
// new total without jumping.
if (!_uiIsUpdating)
{
_displayedCredits = _actualCredits;

// fix credit counting rounding issue
FixRounding();

UpdateUiText();
}
else
{
_animStartCredits += amt;
}
}
else
{	
_pendingCredits += amt;
// Credits added while inactive stay pending until a later add starts the count.
if (!_uiIsUpdating && gameObject.activeInHierarchy)
{
StartCoroutine(ApplyPendingCredits(playCoinSounds, giver, betOverride, timeOverride));
}
}
}

public void CountDown(bool immediately = false)
{
// With immediately false, the running count or a new one counts down to zero.
_actualCredits = 0;

if (immediately)
{
_displayedCredits = 0;
UpdateUiText();
}
else
{
if (!_uiIsUpdating && gameObject.activeInHierarchy)
{
StartCoroutine(ApplyPendingCredits(false, CreditBalanceModel.Giver.Normal));
}
}
}

/// <summary>
/// Animates _displayedCredits to _actualCredits; _uiIsUpdating stops a second coroutine starting
/// while this one runs.
/// </summary>
IEnumerator ApplyPendingCredits(bool playCoinSounds, 
CreditBalanceModel.Giver giver,
double betOverride = 0,
float timeOverride = 0)
{
_uiIsUpdating = true;
_uiUpdateForceStop = false;
float timeStart = Time.time;

_animStartCredits = _displayedCredits;
double creditDiff = _actualCredits - _displayedCredits;

if (timeOverride > 0f)
{
// The override replaces _uiUpdateTime for later counts too.
_uiUpdateTime = timeOverride;
}
else
{
if (giver == CreditBalanceModel.Giver.Normal || betOverride > 0)
{
_uiUpdateTime = AnimationTimeForWinAmountSpew(Mathf.Abs((float)creditDiff), betOverride);
}
else if (giver == CreditBalanceModel.Giver.IAP)
{
// Givers other than Normal and IAP with no bet override keep the last _uiUpdateTime.
_uiUpdateTime = 2f;
}
}

float lastPlayCoinsSoundsTime = Time.time;
// animate for _uiUpdateTime seconds

while(true)
{
// Past _uiUpdateTime the percent goes over 1, and the snap below ends the loop.
float percent = (Time.time - timeStart) / _uiUpdateTime;

if (!GameSettings.instance._isClassic)
{
// play with acceration a curve near the end
percent = percent * percent;
}

if (playCoinSounds && Time.time - lastPlayCoinsSoundsTime > 0.1f)
{
AudioPlayer.instance.PlayRandomSoundEffect(AudioPlayer.instance._globalAudio._coinHit,
0, SpewManager.instance._coinHitVolume);

lastPlayCoinsSoundsTime = Time.time;
}

if (_uiUpdateForceStop)
{
percent = 1f;
}

double newDisplayedCredits = 0;

if (GameSettings.instance._isClassic)
{
// Classic counts the remaining integer credits in bet amount increments
// So for example, we wouldn't do 25.7% of credits and then want to count up exactly that amount
// So we will
// 1. Get a diff
// 2. Times it by percent
// 3. Divide the diff by the bet amount, add 1 since we start at zero and round!
// 4. Times the round amount by the bet amount and add it back to the start amount

// So for example
// START = 4600
// END 	= 5220

// diff = (5220-4600) = 620
// diff * 45% = 279
// 279/100 = 2.79 -- CORRECT
// (279/100)+1 = 3.79 -- ADVANCED PAST WHERE WE SHOULD BE (4600+620*0.45)=4879
// Round(3.79) = 4
// 4 * 100bet = 400
// 4600+400 = 5000 -- CORRECT

double diff = (creditDiff * percent);

// Classic counts up to next bet increment instantly
double betAmount = (betOverride > 0 ? betOverride : SlotMachine.instance._model._lastBetAmount);
// Classic counts in whole bets, so a tiny win still steps one full bet and is then clamped by the
// check below.
double integerDiff = (System.Math.Round(diff / betAmount)+1);

newDisplayedCredits = _animStartCredits + (integerDiff * betAmount);

// if we are about to go past the end amount, stop
if (newDisplayedCredits > _actualCredits)
{
percent = 1f;
}
}
else
{
newDisplayedCredits = _animStartCredits + (creditDiff * percent);
}

// get the pending credits from this
_pendingCredits = _actualCredits - newDisplayedCredits;

// if this is the last iteration, snap to the correct amount
if (percent >= 1)
{
// Snapping on the last pass makes the loop end exactly on the actual value.
_displayedCredits = _actualCredits;
_pendingCredits = 0;
}
else
{
_displayedCredits = newDisplayedCredits;
}

UpdateUiText();

// keep going until we have no pending credits left
if (_pendingCredits != 0)
{
if (GameSettings.instance._isClassic)
{
// One step per coin sound in classic mode; otherwise one step per frame.
yield return new WaitForSeconds(AudioPlayer.CLASSIC_COIN_SOUND_LENGTH);
}
else
{
yield return 0;
}
}
else
{	
break;
}
}

if (FixRounding())
{
UpdateUiText();
}

_uiIsUpdating = false;

_animStartCredits = 0;
}

/// <summary>
/// Classic: one coin sound length per started bet, so 2.5 bets take 3 sounds. Otherwise the time is
/// chosen from the win-to-bet ratio, times the game multiplier.
/// </summary>
public static float AnimationTimeForWinAmountSpew(double winAmount, double overrideBetAmount = 0)
{
if (GameSettings.instance._isClassic)
{
double betAmount = overrideBetAmount > 0 ? overrideBetAmount : SlotMachine.instance._model._lastBetAmount;
if (betAmount <= 0)
{
// can be 0 if starting a bonus round at the start of a new session
return 2f;
}
float coinsToCount = (float)(winAmount / betAmount);

//formula: coins count * sound duration

int coinsToCountUpInt = Mathf.CeilToInt(coinsToCount);
float calculatedDuration = coinsToCountUpInt * AudioPlayer.CLASSIC_COIN_SOUND_LENGTH;

return calculatedDuration;
}
else
{
if (SlotMachine.instance._model._lastBetAmount <= 0)
{
// can be 0 if starting a bonus round at the start of a new session
return 2f;
}

float winsPerWager = (float)(winAmount / SlotMachine.instance._model._lastBetAmount);

// A ratio of zero or below, or NaN, keeps the 2.5 second default.
float time = 2.5f;

if (winsPerWager > 0 && winsPerWager < 0.25f){ time = 0.5f; }
else if (winsPerWager >= 0.25f && winsPerWager < 0.5f){ time = 0.75f; }
else if (winsPerWager >= 0.5f && winsPerWager < 1.0f){ time = 1.0f; }
else if (winsPerWager >= 1.0f && winsPerWager < 2.0f){ time = 1.5f; }
else if (winsPerWager >= 2.0f && winsPerWager < 3.0f){ time = 2f; }
else if (winsPerWager >= 3.0f && winsPerWager < 4.0f){ time = 2.5f; }
else if (winsPerWager >= 4.0f && winsPerWager < 5.0f){ time = 3f; }
else if (winsPerWager >= 5.0f && winsPerWager < 6.0f){ time = 10f; }
else if (winsPerWager >= 6.0f && winsPerWager < 7.5f){ time = 10f; }
else if (winsPerWager >= 7.5f && winsPerWager < 10f){ time = 10f; }
else if (winsPerWager >= 10f && winsPerWager < 20f){ time = 15f; }
else if (winsPerWager >= 20f && winsPerWager < 50f){ time = 15f; }
else if (winsPerWager >= 50) { time = 30f; }

time *= GameSettings.instance._coinAnimationTimeMulitiplier;

return time;
}
}

/// <summary>
/// Divides by the last bet with no zero check, so a zero bet gives an infinite ratio and 30
/// seconds.
/// </summary>
public static float AnimationTimeForWinAmountCountUp(double winAmount)
{
float winsPerWager = (float)(winAmount / SlotMachine.instance._model._lastBetAmount);
float time = 10;

if (winsPerWager > 0 && winsPerWager < 10f){ time = 10f; }
else if (winsPerWager >= 10f && winsPerWager < 25f){ time = 15f; }
else if (winsPerWager >= 25f) { time = 30f; }

return time;
}

public static bool PlayCoinsLoopSoundForWinAmount(double winAmount)
{
// winsPerWager
float winsPerWager = (float)(winAmount / SlotMachine.instance._model._lastBetAmount);

// > 5 weps
return (winsPerWager > 5);
}

public void StopCreditsAnimation()
{
if (_uiIsUpdating)
{
// The loop reads this on its next pass and jumps to the end value.
_uiUpdateForceStop = true;
}
}

private void UpdateUiText()
{
string truncatedCredits;

// NaN is shown as 0; other values lose their fraction and get group separators.
if (Double.IsNaN(_displayedCredits))
{
truncatedCredits = "0";
}
else
{
truncatedCredits = System.Math.Truncate(_displayedCredits).ToString("N0");
}

if (_textBox != null)
{
_textBox.text = _preText + truncatedCredits;
}
}
}
