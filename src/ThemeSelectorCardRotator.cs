/*
 * Makes a group of lobby cards take turns, so that only one animates at a time. Each card has an
 * index in a group of _total, and its _time runs through a cycle of _total six-second slots. The
 * card animates only during its own slot and stays static the rest of the time. Switching between
 * static and moving pauses or plays the particles, Spine animations and Animators gathered by
 * FillArrays.
 */
using System.Collections.Generic;
using UnityEngine;

public class ThemeSelectorCardRotator : MonoBehaviour
{
    public int _index;
    public int _total;

    bool _isStatic;
    bool _prevIsStatic;
    bool _needUpdate;
	public UITileNew tile;
    
    float _time;
    
    public List<ParticleSystem> _particles;
    public List<SkeletonAnimation> _animations;
    public List<Animator> _animators;

    /// <summary>
    /// Forces Update to reapply the current state after the component is re-enabled.
    /// </summary>
    void OnEnable() {
        _needUpdate = true;
    }
    
    void Update() {
        // changing states if we need to
        if (_prevIsStatic != _isStatic || _needUpdate) {
            _needUpdate = false;
            
            if (_isStatic) {
                PauseParticles();

                SetAnimations(true);
                SetAnimators(true);
            } else {
                PlayParticles();

                SetAnimations(false);
                SetAnimators(false);
            }
        }
        
        _prevIsStatic = _isStatic;
        
                
        const float shortTime = 2f;
        const float longTime = 4f;
        
        const float everyone = shortTime + longTime;
        
        _time += Time.deltaTime;
        
        const float time = everyone;
        
        // Each slot lasts 6 s. For example, index 1 of 3 is static over 0–6, moving over 6–12 and
        // static until 18, after which _time resets. For the last index, beginingStaticEnd equals
        // beginingMoving.
        float beginingStatic = time * _index;
        float beginingMoving = beginingStatic + time;
        float beginingStaticEnd = beginingMoving + time * (_total - _index - 1);
        
		// Off-screen tiles restart their cycle and stay static.
		if (tile != null && tile.IsTileOffScreen()) {             
            _time = 0f;
            _isStatic = true;
		}
		else if (_time > 0f && _time < beginingStatic) {			
            _isStatic = true;
		}
        else
        if (_time >= beginingStatic && _time < beginingMoving) {
            float t = _time - beginingStatic;
            
            // Within its slot, the card moves except at exactly 0, 2 and 4 s, which count as
            // static.
            if ((t > 0f && t < shortTime) || (t > shortTime && t < longTime) || (t > longTime && t < everyone)) {
                _isStatic = false;
            } else {
                _isStatic = true;
            }
        }
        else
        if (_time >= beginingMoving && _time < beginingStaticEnd) {
            _isStatic = true;
        }
        else
        if (_time > beginingStaticEnd) {
            // Resetting to zero starts the next cycle, with this card static until its slot comes
            // round again.
            _time = 0;
            _isStatic = true;
        }
    }
    
    /// <summary>
    /// Collects components, including inactive ones. It has to run before the state switches can
    /// act; until then the lists are null and the switches do nothing.
    /// </summary>
    public void FillArrays(GameObject go) {
        _particles = new List<ParticleSystem>(go.GetComponentsInChildren<ParticleSystem>(true));
        _animations = new List<SkeletonAnimation>(go.GetComponentsInChildren<SkeletonAnimation>(true));
        _animators = new List<Animator>(go.GetComponentsInChildren<Animator>(true));
    }
    
    /// <summary>
    /// Clears and pauses every particle system and stops and rewinds the Spine animations;
    /// Animators are not touched.
    /// </summary>
    public void ResetState() {
        if (_particles == null) {
            return;
        }
        
        for (int i = 0, c = _particles.Count; i < c; ++i) {
            ParticleSystem particle = _particles[i];
            particle.Clear();
            particle.Pause();
            particle.playOnAwake = false;
            particle.time = 0.0f;
        }
        
        SetAnimations(true);
    }
    
    /// <summary>
    /// Restarts the particles from the beginning with emission turned on.
    /// </summary>
    void PlayParticles() {
        if (_particles == null) {
            return;
        }
        
        for (int i = 0; i < _particles.Count; ++i) {
            if (_particles[i] != null) {
                _particles[i].Play();
                _particles[i].enableEmission = true;
                _particles[i].time = 0f;
            }
        }
    }
    
    void PauseParticles() {
        if (_particles == null) {
            return;
        }

        for (int i = 0, c = _particles.Count; i < c; ++i) {
            ParticleSystem particle = _particles[i];
            if (particle != null) {
                particle.enableEmission = false;
                particle.playOnAwake = false;
                particle.time = 0f;
            }
        }
    }
    
    /// <summary>
    /// When pause is true, each skeleton is disabled; in both cases track 0 is rewound to time
    /// zero.
    /// </summary>
    void SetAnimations(bool pause) {
        if (_animations == null) {
            return;
        }
        
        for (int i = 0, c = _animations.Count; i < c; ++i) {
            SkeletonAnimation anim = _animations[i];
            anim.enabled = !pause;

            if (anim.state != null) {
                Spine.TrackEntry trackEntry = anim.state.GetCurrent(0);
                if (trackEntry != null) {
                    trackEntry.Time = 0.0f;
                }
            }
        }
    }

    void SetAnimators(bool pause) {
        if (_animators == null) {
            return;
        }

        for (int i = 0, c = _animators.Count; i < c; ++i) {
            Animator anim = _animators[i];
            anim.enabled = !pause;
            // Restarts the current state on layer 0 from its beginning, whether pausing or
            // resuming.
            anim.Play(anim.GetCurrentAnimatorStateInfo(0).fullPathHash, 0, 0f);
        }
    }
}
