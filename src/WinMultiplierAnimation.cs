/*
 * Shows the wilds-multiplier effect on a slot machine. Awake and Start subscribe to the machine's
 * spin, reel-stop and free-spin events, and Start creates a hidden static container that stays
 * visible during free spins. When the reels stop with the multiplier triggered, a container is
 * placed at the anchor and a multiplier animation plays, hiding the static container. The next
 * spin start destroys both and shows the static container again if free spins are still running.
 * OnDestroy unsubscribes from all four events and destroys any objects created.
 */
using UnityEngine;

public class WinMultiplierAnimation : MonoBehaviour
{

    public GameObject _animationContainerPrefab;
    public GameObject _animationContainerStaticPrefab;
    public WildsMultiplierAnimation _animationPrefab;
    public Transform _anchor;

    private GameObject _animationContainer;
    private GameObject _animationContainerStatic;

    private WildsMultiplier _wildsMultiplier;
    private SlotMachine _slotMachine;
    private WildsMultiplierAnimation _multiplierAnimation;
    /// <summary>
    /// Set and cleared by the free-spin events; read at spin start to bring the static container
    /// back.
    /// </summary>
    private bool _freeSpinning;

	// Use this for initialization
	void Awake ()
	{
	    // Runs before Start, so the reel and spin handlers exist before the static container is
	    // built.
	    _slotMachine = SlotMachine.instance;
        _wildsMultiplier = _slotMachine._model.GetCustomMechanics<WildsMultiplier>();
        _slotMachine.OnReelsStopped += OnReelsStopped;
        _slotMachine.OnSpinStart += OnSpinStart;
	}

    void Start()
    {
        // The static container is parented to the reels holder at the anchor's local position and
        // stays inactive until free spins begin.
        _animationContainerStatic = Instantiate(_animationContainerStaticPrefab) as GameObject;
        _animationContainerStatic.transform.parent = SlotMachine.instance._reelsHolder;
        _animationContainerStatic.transform.localPosition = _anchor.transform.localPosition;
        _animationContainerStatic.SetActive(false);
        _slotMachine.OnStartFreeSpins += OnStartFreeSpins;
        _slotMachine.OnEndFreeSpins += OnEndFreeSpins;
    }

    void OnDestroy()
    {
        _slotMachine.OnReelsStopped -= OnReelsStopped;
        _slotMachine.OnSpinStart -= OnSpinStart;
        _slotMachine.OnStartFreeSpins -= OnStartFreeSpins;
        _slotMachine.OnEndFreeSpins -= OnEndFreeSpins;
        
        if(_animationContainer != null) Destroy(_animationContainer);
        if(_animationContainerStatic != null) Destroy(_animationContainerStatic);
        if (_multiplierAnimation != null) Destroy(_multiplierAnimation.gameObject);
    }

    private void OnReelsStopped()
    {
        if (_wildsMultiplier != null && _wildsMultiplier._triggered)
        {
            // The loop keeps the multiplier of the last wild in the list; with no wilds it stays 0
            // and nothing is shown.
            int multiplier = 0;
            foreach (var wild in _wildsMultiplier._wilds)
            {
                multiplier = wild._multiplier;
            }

            // The new container is created per win and destroyed at the next spin start.
            if (_animationContainerPrefab != null && multiplier > 0)
            {
                _animationContainer = Instantiate(_animationContainerPrefab) as GameObject;
                _animationContainer.transform.parent = SlotMachine.instance._reelsHolder;
                _animationContainerStatic.transform.localPosition = _anchor.transform.localPosition;
                _animationContainer.transform.localPosition = _anchor.transform.localPosition;
                PlayMultiplierAnimation(multiplier, _animationContainer.transform);
            }
        }
    }

    private void OnStartFreeSpins(int numSpins)
    {
        if (_animationContainerStatic != null)
        {
            _animationContainerStatic.SetActive(true);
            _freeSpinning = true;
        }
    }

    private void OnEndFreeSpins(double freeSpinPayout)
    {
        if (_animationContainerStatic != null)
        {
            _animationContainerStatic.SetActive(false);
            _freeSpinning = false;
        }
    }

    /// <summary>
    /// Clears the previous win's objects at each spin start.
    /// </summary>
    void OnSpinStart()
    {
        if(_animationContainer != null) Destroy(_animationContainer);
       
        if(_freeSpinning)
        {
           _animationContainerStatic.gameObject.SetActive(true);
        }
        if(_multiplierAnimation != null) Destroy(_multiplierAnimation.gameObject);
    }

    private void PlayMultiplierAnimation(int multiplier, Transform symbol)
    {
        if (_animationPrefab == null) return;
        // Hides the static container while the multiplier animation plays; OnSpinStart shows it
        // again during free spins.
        _animationContainerStatic.gameObject.SetActive(false);
        WildsMultiplierAnimation animation = Instantiate(_animationPrefab) as WildsMultiplierAnimation;
        if (animation != null)
        {
            // The z offset of -300 puts the animation in front of the symbol position.
            Vector3 pos = symbol.position + new Vector3(0f, 0f, -300f);
            animation._t.parent = _slotMachine._t;
            animation._t.position = pos;
            animation.AnimateX(multiplier, false);
            _multiplierAnimation = animation;
        }
    }
}
