/*
 * Full-screen window that registers itself as the static instance on Awake, finishes loading on
 * Start and hides when its button is pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class TournamentUnlockScreen : FullScreenWindow
{
    public static TournamentUnlockScreen instance;

    public override void Awake()
    {
        base.Awake();
        instance = this;
    }

    public override void Start()
    {
        base.Start();

        DoneLoading();
    }

    // Should be the "close" button.
    public void PlayOnButtonPressed()
    {
        Hide();
    }
}
