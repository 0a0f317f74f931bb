/*
 * Manages three visual states of a lobby card: a live animation, a grayed and frozen copy of it,
 * and an unlock animation. In play mode, Awake builds any missing states from prefabs, attaches a
 * rotator to the live card and makes the grayed copy. MakeGrayed, MakeAnimated and MakeUnlock then
 * each show one state and hide the others, and _allAnimations holds all three in a fixed order.
 */
using UnityEngine;
using System.Collections.Generic;
using FC;

[ExecuteInEditMode]
public class ThemeSelectorCardObs : MonoBehaviour {
    public Transform _unlockAnimationPrefab;
    public Transform _animationPrefab;
    public Transform _borderPrefab;
    public int _rotatorIndex;
    public int _rotatorTotal;
    
    public Transform _animation;
    Transform _grayedAnimation;
    Transform _unlockAnimation;
    
    List<Transform> _allAnimations;
    
    /// <summary>
    /// Taken from the live card's ThemeSelectorCard; it stays null if that component is absent.
    /// </summary>
    public FCSymbolMask _mask { get; private set; }
    
    public bool _isAnimating;
    
    ThemeSelectorCardRotator _rotator;
    
    void Awake() {
        _allAnimations = new List<Transform>();
        
        // Because the class also runs in edit mode, instantiation happens only in play mode; in
        // the editor, the list is still filled with whatever references exist.
        if (Application.isPlaying) {
            if (_animation == null && _animationPrefab != null) {
                _animation = Utils.InstantiateAsChild(_animationPrefab, transform);
                ThemeSelectorCard tslCard = _animation.GetComponent<ThemeSelectorCard>();
                if (tslCard != null) {
                    _mask = tslCard._mask;
                    
                    // The rotator goes on the animation root and takes its index and total here;
                    // ResetRotator copies them again later.
                    _rotator = tslCard._animationRoot.gameObject.AddComponent<ThemeSelectorCardRotator>();
                    _rotator._index = _rotatorIndex;
                    _rotator._total = _rotatorTotal;
                    _rotator.FillArrays(tslCard.gameObject);
                }
            }
            
            if (_unlockAnimation == null && _unlockAnimationPrefab != null) {
                _unlockAnimation = Utils.InstantiateAsChild(_unlockAnimationPrefab, transform);
                _unlockAnimation.gameObject.SetActive(false);
            }
            
            // The gray copy clones _animation, so it is created after the live animation; if there
            // is no live animation, nothing is created.
            if (_grayedAnimation == null) {
                CreateGrayed();
            }
        }

        // The order is grayed, live, unlock. Entries can be null, and DisableAllExcept skips them.
        _allAnimations.Add(_grayedAnimation);
        _allAnimations.Add(_animation);
        _allAnimations.Add(_unlockAnimation);
    }
    
    public void ResetRotator() {
        if (_rotator != null) {
            _rotator._index = _rotatorIndex;
            _rotator._total = _rotatorTotal;
        }
    }
    
    /// <summary>
    /// Also resets the rotator, so particles are cleared and animations stopped while the card is
    /// gray.
    /// </summary>
    public void MakeGrayed() {
        _isAnimating = false;
        DisableAllExcept(_grayedAnimation);
        
        if (_rotator != null) {
            _rotator.ResetState();
        }
    }

    public void MakeAnimated() {
        _isAnimating = true;
        DisableAllExcept(_animation);
    }

    /// <summary>
    /// Hides the live card's mask and gives the unlock animation's mask the lock-animation id.
    /// </summary>
    public void MakeUnlock() {
        if (_mask != null) {
            _mask.gameObject.SetActive(false);
        }

        DisableAllExcept(_unlockAnimation);

        FCSymbolMask lockAnimationMask = _unlockAnimation.GetComponentInChildren<FCSymbolMask>();
        if (lockAnimationMask != null) {
            lockAnimationMask.SetUniqueId((int)Obscurity.ObscurityMasks.LOCK_ANIMATION);
        }
    }
    
    /// <summary>
    /// Activates the target first, then deactivates every other non-null entry; passing null hides
    /// all of them.
    /// </summary>
    void DisableAllExcept(Transform anim) {
        if (anim != null) {
            anim.gameObject.SetActive(true);
        }
        
        for (int i = 0; i < _allAnimations.Count; ++i) {
            if (_allAnimations[i] != anim && _allAnimations[i] != null) {
                _allAnimations[i].gameObject.SetActive(false);
            }
        }
    }
    
    void CreateGrayed() {
        // Puts this object on the ui layer before the copy is made.
        UITools.SetLayer(gameObject, LayerMask.NameToLayer(Layers.ui));
        
        if (_animation != null) {
            Transform animCopy = Object.Instantiate<Transform>(_animation);
            if (animCopy != null) {
                animCopy.name = "grayed";
                animCopy.SetParent(transform, false);
                animCopy.localPosition = Vector3.zero;
                
                // Removes the rotator and delayed activation from the copy so it neither cycles
                // nor switches itself on.
                Object.Destroy(animCopy.GetComponentInChildren<ThemeSelectorCardRotator>());
                Object.Destroy(animCopy.GetComponentInChildren<DelayedActivation>());
                
                // destroy all particles
                ParticleSystem[] particles = animCopy.GetComponentsInChildren<ParticleSystem>(true);
                foreach (ParticleSystem p in particles) {
                    if (p != null) {
                        // DestroyImmediate removes the particle objects at once, so later
                        // GetComponentsInChildren calls on the copy no longer find them.
                        Object.DestroyImmediate(p.gameObject);
                    }
                }
                
                // freeze all animations and make them gray
                SkeletonAnimation[] anims = animCopy.GetComponentsInChildren<SkeletonAnimation>(true);
                foreach (SkeletonAnimation anim in anims) {
                    // A time scale of zero freezes each skeleton on its current pose, and the
                    // vertex color override darkens it and makes it partly transparent.
                    anim.timeScale = 0.0f;
                    anim.overrideVertexColor = true;
                    anim.vertexColor = new Color(0.3f, 0.3f, 0.3f, 0.7f);
                }

                // destroy all masks
                SpriteMask[] masks = animCopy.GetComponentsInChildren<SpriteMask>(true);
                foreach (SpriteMask mask in masks) {
                    if (mask != null) {
                        // Each mask is removed from the copy together with its game object.
                        Object.Destroy(mask.gameObject);
                    }
                }
                
                _grayedAnimation = animCopy;
                _grayedAnimation.gameObject.SetActive(false);
            }
        }
    }
}
