/*
 * Checkbox-style toggle for a uGUI Button: each click flips _Enabled, which shows or hides the
 * mark and raises OnStateChanged only when the value actually changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class uGUIToggleControl : MonoBehaviour
{
    public GameObject _mark;

    public bool _on = true;

    public bool _Enabled
    {
        get { return _on; }
        set
        {
            if (_on == value) return;

            _on = value;

            _mark.SetActive(value);

            if (OnStateChanged != null)
            {
                OnStateChanged(value);
            }
        }
    }

    public event Action<bool> OnStateChanged;

    private void Start()
    {
        // Requires a Button component on the same object.
        GetComponent<Button>().onClick.AddListener(()=> OnClick());
        // Start shows the mark for the configured state without raising OnStateChanged.
        _mark.SetActive(_on);
    }

    private void OnClick()
    {
        _Enabled = !_Enabled;
    }
}
