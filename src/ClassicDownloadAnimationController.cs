/*
 * Drives a "DOWNLOADING" label and two stepped progress bars from the inherited progress value,
 * with each bar covering one half of the 0–100 range. Awake sets up the bars and starts a
 * coroutine that blinks the label until progress reaches 100, then changes it to "COMPLETE".
 */
using UnityEngine;
using System.Collections;

public class ClassicDownloadAnimationController : DownloadAnimationControllerBase {
    public ProgressBarControlStepped _leftProgressBar;
    public ProgressBarControlStepped _rightProgressBar;
    public TextBoxProxy _downloadText;

    void Awake() {
        _downloadText.text = "DOWNLOADING";
        _leftProgressBar.SetValueRange(0f, 50f);
        _rightProgressBar.SetValueRange(0f, 50f);
        StartCoroutine(FlashAnim());
    }

    IEnumerator FlashAnim() {
        _downloadText.gameObject.SetActive(true);
        while (true) {
            yield return new WaitForSeconds(0.5f);
            // Progress is checked only after each half-second wait, so completion can be seen up
            // to 0.5 s late, and the label is visible whenever the loop ends.
            if (progress >= 100f) {
                break;
            }
            _downloadText.gameObject.SetActive(false);
            yield return new WaitForSeconds(0.5f);
            _downloadText.gameObject.SetActive(true);
            if (progress >= 100f) {
                break;
            }
        }
        _downloadText.text = "COMPLETE";
    }

    public override void SyncView() {
        // The left bar fills over the first half and the right bar over the second; e.g. progress
        // 70 gives left 50 and right 20, and progress 30 gives left 30 and right 0.
        _leftProgressBar.SetValue(Mathf.Min(50f, progress), false);
        _rightProgressBar.SetValue(Mathf.Max(0f, progress - 50f), false);
    }

    public override void ShowError(string title) {
    }

    public override void AnimateOnUnlock() {
    }
}
