/*
 * Holds debug text box fields and forwards debug button presses to the options screen by method
 * name.
 */
using UnityEngine;


public class OptionsScreenDebugButtons : MonoBehaviour
{
	public TextBoxProxy _cudlr;

	public TextBoxProxy _server;

	public TextBoxProxy _reelEdit;

	public TextBoxProxy _pdcv;

	public TextBoxProxy _latestBoard;

	public void DebugButtonPressed(string call)
	{
		// Unity's SendMessage invokes the method named by call on the options screen's components.
		OptionsScreen.instance.SendMessage(call);
	}
}
