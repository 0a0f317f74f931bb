/*
 * Base for dialogs inside a FullScreenWindow, with a 250 default height and a switch for every
 * active child tk2dButton.
 */
using UnityEngine;

public class ChildDialog : MonoBehaviour {
	
	public FullScreenWindow _parent;
	
	public virtual float GetHeight()
	{
		return 250;
	}

	public virtual void SetButtonStatus(bool status) {

		tk2dButton[] buttons = GetComponentsInChildren<tk2dButton>(false);
		for(int i = 0; i < buttons.Length; i++){
			buttons[i].enabled = status;
		}
	}
}
