/*
 * Animates a TextMeshProUGUI number from 0 up to a target. StartCounting arms it; Update then
 * waits out the delay and lerps the shown value over _finishCountTimer seconds while a counter
 * sound plays. When the target is reached, Update passes the sound to FadeAudioSource and stops
 * counting. OnDestroy does the same for the sound if the object goes away mid-count.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class BonusAmountCounter : MonoBehaviour {
    bool _startCounting;
    float _maxAmt;
    float _currentAmt;
    float _delay;
    float _delayTimer;
    float _countTimer;
    /// <summary>
    /// Count duration in seconds; Lerp clamps its t at 1, so the target is reached once _countTimer
    /// hits 1.5.
    /// </summary>
    float _finishCountTimer = 1.5f;
    AudioSource _counterSound = null;


    private void Update() {
        if (_startCounting) {
            if (_delayTimer >= _delay) {
                if (_currentAmt < _maxAmt) {
                    if (_counterSound == null) {
                        
                        AudioPlayer.instance.PlaySoundEffect(
                            AudioPlayer.instance._globalAudio._dailyBonusCounter,
                            0f,
                            1f,
                            (audSrc) => { _counterSound = audSrc; }
                            
                        );
                    }
                    // The first counting frame shows 0, since _countTimer starts at 0.
                    _currentAmt = Mathf.Lerp(0f, _maxAmt, _countTimer / _finishCountTimer);
                    _countTimer += Time.deltaTime;

                    if (_currentAmt >= _maxAmt) {
                        _currentAmt = _maxAmt;
                        if (_counterSound != null) {
                            AudioPlayer.instance.FadeAudioSource(
                                _counterSound,
                                0f, 0f, 0f, true
                            );
                            // Cleared so the same source is not handed to FadeAudioSource again
                            // from OnDestroy.
                            _counterSound = null;
                        }
                        _startCounting = false;
                    }
                    GetComponent<TextMeshProUGUI>().text = _currentAmt.ToString("N0");
                }
            } else {
                _delayTimer += Time.deltaTime;
            }
        }
    }

    public void StartCounting(float maxAmt, float delay) {
        if (maxAmt > 0) {
            _maxAmt = maxAmt;
            // Example: delay 0.3 waits 0.5 s, then counts for 1.5 s. Only the target and delay are
            // set, so the timers keep values from any earlier count.
            _delay = delay + 0.2f;
            _startCounting = true;
        } else {
            // A zero or negative target clears the text and never starts counting.
            GetComponent<TextMeshProUGUI>().text = string.Empty;
        }
        
    }

    void OnDestroy() {

        if (_counterSound != null) {
            AudioPlayer.instance.FadeAudioSource(
                _counterSound,
                0f, 0f, 0f, true
            );
            _counterSound = null;
        }
        
    }
}
