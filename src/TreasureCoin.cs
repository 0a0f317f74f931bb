/*
 * Shows, hides and spins a prize coin made of nested transforms. Awake hides it and caches the
 * bottom transform's rotation. StartMoving shows it and picks random spin, scale and arc values.
 * Update spins the bottom transform every frame.
 */
using UnityEngine;

public class TreasureCoin : MonoBehaviour
{
	public float _rotationMaxSpeed = 150;
	
	public Transform _topT;
	public Transform _middleT;
	public Transform _bottomT;
	public GameObject _go;
	
	public Vector3 _arcVector;
	public float _arcFloat;
	
	public float _time;
	public bool _orbiting;
	public float _arcVectorSpeed;
	public State _state;
	public Vector3 _orbitPos;
	public float _orbitRads;
	
	[HideInInspector]
	public bool _visible;
	
	[HideInInspector]
	public Vector3 _rotation;
	[HideInInspector]
	public Quaternion _bottomRot;

	public Vector3 _bottomRotVec;
	
	public float _scaleDif;
	
	private void Awake()
	{
		_go.SetActive(false);
		_visible = false;
		
		// StartMoving restores this cached rotation before adding _bottomRotVec, so the offset
		// doesn't build up over repeated calls.
		_bottomRot = _bottomT.rotation;
		
		_topT.localPosition = Vector3.zero;
		_middleT.localPosition = Vector3.zero;
		_bottomT.localPosition = Vector3.zero;
		
		// Each axis spins at a random 0 to _rotationMaxSpeed degrees per second.
		_rotation = new Vector3(Random.Range(0, _rotationMaxSpeed), Random.Range(0, _rotationMaxSpeed), Random.Range(0, _rotationMaxSpeed));
	}
	
	public void StartMoving(bool inJackpot = false)
	{
		_go.SetActive(true);
		_visible = true;
		
		_orbiting = false;
		
		_rotation = new Vector3(Random.Range(0, _rotationMaxSpeed), Random.Range(0, _rotationMaxSpeed), Random.Range(0, _rotationMaxSpeed));
		
		_bottomT.rotation = _bottomRot;
		_bottomT.Rotate(_bottomRotVec.x, _bottomRotVec.y, _bottomRotVec.z);
		
		_middleT.localPosition = Vector3.zero;
		
		// With _scaleDif 0.2, the uniform scale falls between 0.8 and 1.2.
		float scale = 1 + Random.Range(-_scaleDif, _scaleDif);
		
		transform.localScale = new Vector3(scale, scale, scale);
		
		if (inJackpot)
		{
			// Gives a value between -120 and -80. The non-jackpot branch leaves _arcFloat and
			// _arcVectorSpeed at their earlier values.
			_arcFloat = Random.Range(-80f, -120f);
			_arcVector = _middleT.up * Random.Range(-30f, 30f);
			
			_arcVectorSpeed = Random.Range(0.5f, 2.0f);
		}
		else
		{
			_arcVector = _middleT.up * Random.Range(-100f, 100f);
		}
	}
	
	public void Hide()
	{
		if (_visible)
		{
			_go.SetActive(false);
			_visible = false;
		}
	}
	
	private void Update()
	{
		// Rotation is in world space and scaled by frame time, so the spin speed doesn't depend on
		// the frame rate.
		_bottomT.Rotate(_rotation * Time.deltaTime, Space.World);
	}
	
	
	public enum State
	{
		MovingToOrbit,
		Orbit,
		MovingToDestination
	}
	
	public enum Type
	{
		/// <summary>
		/// The numbers are set explicitly, so reordering the members keeps their values.
		/// </summary>
		Star = 0,
		Coin = 1,
		Tournament = 2
	}	
}
