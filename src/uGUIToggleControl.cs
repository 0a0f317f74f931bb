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
            // Setting the current value is a no-op and raises no event.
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
        GetComponent<Button>().onClick.AddListener(()=> OnClick());
        // Start calls OnClick once, so a control beginning at true ends at false and fires
        // OnStateChanged before any user input.
        OnClick();
    }

    private void OnClick()
    {
        _Enabled = !_Enabled;
    }
}
