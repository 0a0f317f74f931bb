using UnityEngine;

public abstract class DownloadAnimationControllerBase : MonoBehaviour
{
    private float _progress;
    public float progress
    {
        get
        {
            return _progress;
        }
        set
        {
            // Clamps to the 0–100 range, so 150 is stored as 100 and -5 as 0.
            _progress = Mathf.Clamp(value, 0.0f, 100.0f);
            // Every assignment refreshes the subclass view, even when the value has not changed.
            SyncView();
        }
    }

    public abstract void AnimateOnUnlock();
    public abstract void SyncView();
    public abstract void ShowError(string title);
}
