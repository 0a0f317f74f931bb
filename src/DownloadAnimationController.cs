/*
 * Shows download progress as rising water and a moving edge. Awake records the edge's start height
 * and the full water scales, and SyncView maps progress (0–100) onto those bases. AnimateOnUnlock
 * plays a sound and tweens a key hole in from an enlarged, rotated state to its reset pose.
 */
using UnityEngine;
using Holoville.HOTween;

public class DownloadAnimationController : DownloadAnimationControllerBase {
    public Transform _keyHole;
	public Transform _edge;
	public Transform _water1;
	public Transform _water2;
	public Transform _shadow;

	private float _maxWater1ScaleY;
	private Vector3 _water2Scale;
	private float _startEdgeY;

    public float edgeShiftMultiplier = 1.68f;

	/// <summary>
	/// These captured values are the 100% references for SyncView, so Awake has to run before any
	/// SyncView call.
	/// </summary>
	void Awake() {
		_startEdgeY = _edge.localPosition.y;
		_maxWater1ScaleY = _water1.localScale.y;
		_water2Scale = _water2.localScale;
	}
	
	public override void SyncView() {
		
		// In this mode only the first water layer scales, and it does so over the whole 0–100
		// range; the second layer is left as it is.
		if (GameSettings.instance._isSlotsVacation) {
			_water1.localScale = new Vector3(1f, progress / 100f * _maxWater1ScaleY, 1f);
		}
		else if (progress < 70) {
			_water1.localScale = new Vector3(1f, progress / 70f * _maxWater1ScaleY, 1f);
			_water2.localScale = new Vector3(_water2Scale.x, 0f, 1f);
		}
		else {
			_water1.localScale = new Vector3(1f, _maxWater1ScaleY, 1f);
			_water2.localScale = new Vector3(_water2Scale.x, (progress - 70f) / 30f * _water2Scale.y, 1f);
		}

		// The edge rises linearly; at the default multiplier, progress 100 lifts it 168 units
		// above its start.
		float yOffset = progress * edgeShiftMultiplier;
        _edge.localPosition = new Vector3(_edge.localPosition.x, _startEdgeY + yOffset, _edge.localPosition.z);

		if (progress < 70) {
			_edge.localScale = new Vector3(1f, 1f, 1f);
		}
		else if(progress >= 70 && progress < 85) {
			_edge.localScale = new Vector3(1f + (progress - 70f) / 30f, 1f, 1f);
		}
		else if(progress >= 85 && progress < 100) {
			_edge.localScale = new Vector3(1.5f - (progress - 85f) / 15f * 0.5f, 1f, 1f);
		}

	}

    public override void ShowError(string title) {
    }

    public override void AnimateOnUnlock() {
        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._unlockLockSpin, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
        
        // The key hole is reset first so that HOTween.From animates from the given values back to
        // this identity pose.
        _keyHole.localPosition = Vector3.zero;
        _keyHole.localRotation = Quaternion.identity;
        _keyHole.localScale = Vector3.one;

        // A From tween starts at these values (world position 512,384, double size, a 90° turn)
        // and ends at the current state after 0.7 s.
        HOTween.From(_keyHole, 0.7f, 
            new TweenParms()
                .Prop("position", new Vector3(512, 384, _keyHole.position.z))
                .Prop("localScale", new Vector3(2f, 2f, 2f))
                .Prop("localRotation", Quaternion.Euler(0, 0, 90))
        );
    }

}
