/*
 * Subscribes to the click event of an OptionPickScreenButton on the same GameObject and, on each
 * click, passes the effect prefab and parent to Utils.InstantiateAsChild.
 */
using UnityEngine;

public class OptionPickScreenButtonAnimator : MonoBehaviour
{

public Transform _pickFxPrefab;

public Transform _fxParent;

void Start()
    {
    	OptionPickScreenButton button = GetComponent<OptionPickScreenButton>();
    	// Without that component no handler is attached, so clicks never produce the effect.
    	if (button != null)
    	{
    		button.OnClick += OnClick;
    	}
    }

    private void OnClick(OptionPickScreenButton btn)
    {
    	Utils.InstantiateAsChild(_pickFxPrefab, _fxParent);
    }	
}
