using System;

/// <summary>
/// A window that covers the screen: the full-screen windows, and anything else that registers
/// with FullScreenWindow.WindowIsShowing (the level-up spew, the free-spins pick screen). UiManager
/// closes the current one with Hide (back key, a tap on the dim) and hangs callbacks on it.
/// </summary>
public interface iWindow
{
	void Hide();

	void AddOnCloseCallback(Action cb);

	bool CanCloseFromBlackClick();

	bool StillShowTopBar();
}
