using UnityEngine;
using System.Collections;

/// <summary>
/// Loops a set of background sprites by wrapping the scroll position at one sprite height. Either
/// the tk2d parts or the Unity SpriteRenderer parts are shown, chosen by which ApplySkin overload
/// ran last.
/// </summary>
public class ScrollingSprite : MonoBehaviour
{
	public enum ScrollDirection
	{
		Horizontal,
		Vertical,
	};
	
	// Base Object.
	public tk2dSprite _a;
	
	// Second Object.
	public tk2dSprite _b;
	
	// Are we using a UnityEngine.Sprite?
	[HideInInspector]
	public bool _useSprite = false;
	
	// The Background.
	public tk2dSprite[] _scrollingParts;
	
	// The Background.
	public SpriteRenderer[] _parts;
	
	// The Scroll Direction.
	public ScrollDirection _scrollDirection;
	
	// The Sprite Width.
	public float _spriteWidth;
	
	// The Sprite Height.
	public float _spriteHeight;
	
	// The Target Width.
	public float _targetWidth;
	
	// The Target Height.
	public float _targetHeight;
	
	// The Scroll Speed.
	public float _scrollSpeed;
	
	// The Time.
	public float _time;
	
	// The Current Position.
	public float _pos;
	
	// Current Collection.
	public tk2dSpriteCollectionData _collx;
	
	// Current Sprite ID.
	public int _spriteId;
	
	// Current Color.
	public Color _color;
	
	// Setup.
	private bool _setup;
	
	// Start Pos.
	private float _startPos;
	
	// Awake.
	private void Awake()
	{	
		// Store.
		_startPos = _pos;
	}
	
	// On Enable.
	private void OnEnable()
	{
		// Not Set Up.
		_setup = false;
		
		// Coroutines cannot start on an inactive object, so setup waits for the next enable.
		if(!gameObject.activeInHierarchy){ return; }
		
		// Start.
		StartCoroutine(ShowCor());
	}
	
	// Hide.
	public void Hide()
	{
		// No GameObject.
		gameObject.SetActive(false);
		
		// Disable.
		enabled = false;
	}
	
	// Show.
	public void Show()
	{
		// Activate.
		gameObject.SetActive(true);

		// Enable.
		enabled = true;
	}
	
	// Show Cor.
	private IEnumerator ShowCor()
	{
		// Setup.
		Create();
		
		// Must be set before ScrollBg, which returns early while not set up.
		_setup = true;

		// Scrolls by the distance moved since Awake, so the parts are placed at once. With
		// _startPos 0 and _pos 120 this passes -120.
		ScrollBg(-_pos + _startPos);

		yield break;
	}
	
	// Apply.
	public void ApplySkin(tk2dSprite skin)
	{	
		// Not a Sprite.
		_useSprite = false;
		
		// Check.
		if(skin == null){ return; }
		
		// Copy the Sprite.
		_collx = skin.Collection;
		
		// Copy the Sprite ID.
		_spriteId = skin.spriteId;
		
		// Copy the Color.
		_color = skin.color;
		
		// Apply.
		foreach(tk2dSprite sprite in _scrollingParts)
		{
			// Activate.
			sprite.gameObject.SetActive(true);
			
			// Copy.
			Utils.CopyStyleSprite(skin, sprite, false);
		}
		
		// Apply.
		foreach(SpriteRenderer sprite in _parts)
		{
			// Clears the Unity sprite so only the tk2d parts stay visible.
			sprite.sprite = null;
			
			// Turn Off.
			sprite.gameObject.SetActive(false);
		}
	}
	
	// Apply.
	public void ApplySkin(Sprite sprite)
	{	
		// We Are Using a Sprite.
		_useSprite = true;
		
		// Apply.
		foreach(SpriteRenderer s in _parts)
		{
			// Activate.
			s.gameObject.SetActive(true);
			
			// Every part shares the same sprite; Setup reads its size from the first part only.
			s.sprite = sprite;
		}
		
		// Apply.
		foreach(tk2dSprite s in _scrollingParts)
		{
			// Activate.
			s.gameObject.SetActive(false);
		}
	}
	
	// Setup.
	public void Setup()
	{
		// Check.
		if(_useSprite)
		{
			// Copy.
			_spriteWidth = _parts[0].sprite.rect.width;
			// Sprite rect sizes are in texture pixels, while the tk2d branch uses world bounds, so
			// the two paths can measure in different units.
			_spriteHeight = _parts[0].sprite.rect.height;
		}
		else
		{
			// Copy.
			_spriteWidth = _scrollingParts[0].GetBounds().size.x;
			// Needs at least one part in the chosen array; _spriteHeight must be non-zero, since
			// ScrollBg divides by it.
			_spriteHeight = _scrollingParts[0].GetBounds().size.y;
		}
	}
	
	// Create.
	public void Create()
	{
		// Setup.
		Setup();
	}
	
	// ReScroll.
	public void ScrollBg(float scrollAmount)
	{
		// Invert.
		scrollAmount = -scrollAmount;
		
		// Not Set.
		if(!_setup){ return; } 
		
		// Offset.
		_pos-= scrollAmount;
		
		// Calculate.
		float pos = _pos % _spriteHeight;
		
		// Calculate.
		_time  = Mathf.Abs(pos / _spriteHeight);
		
		// Adjust.
		pos+= _spriteHeight / 2;
		
		// Set.
		if(_scrollDirection == ScrollDirection.Vertical)
		{
			// Check.
			if(_useSprite)
			{
				// Loop.
				for(int i = 0; i < _parts.Length; i++)
				{			
					// Get.
					SpriteRenderer child = _parts[i];
						
					// Move.
					child.transform.localPosition = new Vector3(0, Mathf.Floor((_targetHeight - (i * _spriteHeight) - pos) + _spriteHeight - 50f), 0);
				}
			}
			else
			{	
				// Loop.
				for(int i = 0; i < _scrollingParts.Length; i++)
				{			
					// Get.
					tk2dSprite child = _scrollingParts[i];
						
					// Move.
					child.transform.localPosition = new Vector3(0, Mathf.Floor((_targetHeight - (i * _spriteHeight) - pos) + _spriteHeight - 50f), 0);
				}
			}
		}
		
	}
}
