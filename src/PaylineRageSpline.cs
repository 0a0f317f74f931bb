/*
 * Shows a payline as a RageSpline outline plus a particle effect that travels along the payline's
 * positions. Awake clones the spline prefab as a child and keeps its IRageSpline interface for
 * color calls, then Start deactivates the whole object until it is used. On each show, the outline
 * color is set and AnimatePaylineShowCor spawns one particle effect at the first position. It then
 * runs AddControlPoint for indices 1 to 6 one after another, each moving the effect from position
 * idx-1 to position idx. When firstItem is set, the last step chains one more leg towards the
 * frenzy bar before the particles stop, and the effect is destroyed once its trail has faded.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public class PaylineRageSpline : PaylineController {

  public RageSpline _paylineRageSplinePrefab;
  public SymbolHighlightRageSpline _symbolHighlightPrefab;
  public RageSpline _rageSpline;
  private IRageSpline _rs;
  GameObject _splineGo;

  public PaylineFx _paylineParticlesPrefab;
  public float _smoothLineTuningValue = 30.0f;
  public float _darkColorTuningValue = 0.5f;
  /// <summary>
  /// Cap on the number of symbol highlight objects that SetupSymbolHighlightSprites keeps.
  /// </summary>
  int NUM_HIGHLIGHTS = 5;

  public float _paylineParticlesZ = 210.0f;
  /// <summary>
  /// Seconds the trail stays visible; the coroutine waits this long plus 0.2 s before destroying
  /// the effect.
  /// </summary>
  float _paylineParticlesTrailLifetime = 0.65f;
  /// <summary>
  /// Every live particle effect GameObject, so that HidePayline can destroy those still travelling.
  /// </summary>
  List<GameObject> _paylineParticles = new List<GameObject>();

  protected override void Awake() {
    base.Awake();
    if (this.enabled) {
      PaylineController.instance = this;
      _rageSpline = (RageSpline)Instantiate(_paylineRageSplinePrefab);
      _rageSpline.transform.parent = this.transform;
      var pos = _paylineRageSplinePrefab.transform.localPosition;
      // The clone keeps the prefab's local x and y but is placed at local z 36.
      pos.z = 36f;
      _rageSpline.transform.localPosition = pos;
      _rs = (IRageSpline)(_rageSpline);
      _splineGo = _rageSpline.gameObject;
      _originalZ = _t.localPosition.z;
    }
  }

  private void Start() {
    this.gameObject.SetActive(false);
  }

  public Color color {
    get {
      return _rs.GetOutlineColor1();
    }
    set {
      _rs.SetOutlineColor1(value);

      // The second outline color is the same color darkened by _darkColorTuningValue with alpha
      // untouched; with the default 0.5, (1, 0.8, 0.2) becomes (0.5, 0.4, 0.1).
      var col = value;
      col.r *= _darkColorTuningValue;
      col.g *= _darkColorTuningValue;
      col.b *= _darkColorTuningValue;
      _rs.SetOutlineColor2(col);
    }
  }

  protected override void ShowInARowMatchPayline(PaylineSymbolPositions payline, bool firstItem, int index) {
    if (_isPaylineShown) {
      // When the payline is already visible, the current color is saved to _lastColor before the
      // new one is applied.
      _animatingVertChange = true;
      _lastColor = color;
      color = _targetColor;
    } else {
      color = _targetColor;
    }
    ShowPayline();
    StartCoroutine(AnimatePaylineShowCor(payline, firstItem));
  }

  public override void SetupSymbolHighlightSprites() {
    base.SetupSymbolHighlightSprites();
    // Highlights beyond NUM_HIGHLIGHTS have their GameObjects destroyed and are dropped from the
    // list, leaving five.
    if (_symbolHighlights.Count > NUM_HIGHLIGHTS) {
      for (int i = NUM_HIGHLIGHTS; i < _symbolHighlights.Count; ++i) {
        UnityEngine.Object.Destroy(_symbolHighlights[i].gameObject);
        _symbolHighlights[i] = null;
      }

      _symbolHighlights.RemoveRange(NUM_HIGHLIGHTS, _symbolHighlights.Count - NUM_HIGHLIGHTS);
    }
  }

  private void ShowPaylineImmediately(PaylineSymbolPositions payline) {
  }

  IEnumerator AnimatePaylineShowCor(PaylineSymbolPositions payline, bool firstItem) {
    // Ways games skip the travelling particles entirely.
    if (SlotMachine.instance._themeConfig._use1024Paylines) {
      yield break;
    }
    yield return new WaitForSeconds(0.1f);
    var fx = CreateParticles(payline._positions[0]);

    _paylineParticles.Add(fx.gameObject);

    // Each AddControlPoint call is awaited, so the legs run strictly in order along the positions.
    for (int i = 1; i <= 6; ++i) {
      yield return StartCoroutine(AddControlPoint(payline, i, firstItem, fx));
    }

    // Highlights flash only after the last leg has finished.
    foreach (var highlight in _symbolHighlights) {
      if (highlight != null && highlight.enabled) {
        highlight.FlashColor();
      }
    }

    yield return new WaitForSeconds(_paylineParticlesTrailLifetime + 0.2f);
    DestroyParticles(fx);
  }

  IEnumerator AddControlPoint(PaylineSymbolPositions payline, int idx, bool firstItem, PaylineFx fx) {
    Vector3 outEnd = new Vector3(_smoothLineTuningValue, 0f, 0f);
    Vector3 inEnd = new Vector3(-_smoothLineTuningValue, 0f, 0f);
    float elapsed = 0;
    float total = _PAYLINE_CHANGE_ANIMATION_TIME;

    // Each leg takes half the change animation time, while the first leg and leg _NUM_REELS+1 take
    // a quarter; with 1 s, these last 0.5 s and 0.25 s.
    total *= 0.5f;

    if (idx == 1 || idx == _NUM_REELS + 1) {
      total *= 0.5f;
      if (idx == 1) {
        outEnd.x = _smoothLineTuningValue * 0.16f;
      } else {
        inEnd.x = -_smoothLineTuningValue * 0.16f;
      }
    }

    if (idx > 1 && idx < _NUM_REELS && idx < payline._positions.Length) {
      if (payline._positions[idx - 1].y > payline._positions[idx].y
        && payline._positions[idx + 1].y < payline._positions[idx].y) {
        inEnd = Vector3.zero;
      } else if (payline._positions[idx - 1].y < payline._positions[idx].y
          && payline._positions[idx + 1].y > payline._positions[idx].y) {
        inEnd = Vector3.zero;
      }
    }

    if (idx - 1 > 1 && idx - 1 < _NUM_REELS && idx - 1 < payline._positions.Length) {
      if (payline._positions[idx - 2].y > payline._positions[idx - 1].y
        && payline._positions[idx].y < payline._positions[idx - 1].y) {
        outEnd = Vector3.zero;
      } else if (payline._positions[idx - 2].y < payline._positions[idx - 1].y
          && payline._positions[idx].y > payline._positions[idx - 1].y) {
        outEnd = Vector3.zero;
      }
    }
    while (true) {
      // t passes 1 on the last frame, and Vector3.Lerp clamps it there, so the effect ends exactly
      // on toPosition.
      var t = elapsed / total;

      // Stops when the leg's start index runs past the end of the positions array.
      if (idx - 1 >= payline._positions.Length) {
        break;
      }

      var fromPosition = payline._positions[idx - 1];
      Vector3 toPosition;
      // Leg _NUM_REELS+2, or any index past the array, heads for the frenzy bar's fill position,
      // or stays in place when there is no frenzy bar.
      if (idx != (_NUM_REELS + 2) && idx < payline._positions.Length) {
        toPosition = payline._positions[idx];
      } else if (FrenzyBar.instance != null) {
        var frenzyPos = FrenzyBar.instance.FillPosition();
        toPosition = frenzyPos;
      } else {
        toPosition = fromPosition;
      }
      if (idx == _NUM_REELS + 1) {
        // Pushes the end of leg _NUM_REELS+1 a further 22 units to the right.
        toPosition.x += 22;
      }
      var pointPosition = Vector3.Lerp(fromPosition, toPosition, t);
      MoveParticlesTo(fx, pointPosition);

      if (elapsed >= total) {
        // Particle emission stops at the end of leg _NUM_REELS+2 for the first item, or at the end
        // of leg _NUM_REELS+1 otherwise.
        var finalPoint = firstItem ? (_NUM_REELS + 2) : (_NUM_REELS + 1);
        if (idx == finalPoint) {
          StopParticles(fx);
        }
        break;
      }
      // Time advances after the end check, so the frame that reaches total is drawn at the target
      // before the loop exits.
      elapsed += Time.deltaTime;

      // Any yield value with no special meaning resumes the coroutine on the next frame.
      yield return 1;
    }
    if (idx == (_NUM_REELS + 1) && firstItem) {
      // Only the first item chains the extra leg towards the frenzy bar.
      yield return StartCoroutine(AddControlPoint(payline, _NUM_REELS + 2, firstItem, fx));
    }
  }

  protected override void HidePayline() {
    base.HidePayline();
    _splineGo.SetActive(false);
    // Removes effects that are still running, including those whose coroutines have not finished.
    DestroyAllParticles();
  }

  protected override void ShowPayline() {
    _splineGo.SetActive(true);
  }

  protected override void CreateHighlight() {
    // The index is taken before Add, so names start at "symbol highlight 0".
    var idx = _symbolHighlights.Count;
    SymbolHighlightRageSpline highlight = (SymbolHighlightRageSpline)Instantiate(_symbolHighlightPrefab);
    _symbolHighlights.Add(highlight);

    highlight.transform.parent = this._t;
    highlight.transform.localPosition = _symbolHighlightPrefab.transform.localPosition;
    highlight.name = "symbol highlight " + idx;
    highlight._effectSprite.SetUv2 = true;
    highlight._effectMat = _symbolHighlightMat;
    highlight._effectSprite.GetComponent<Renderer>().sharedMaterial = _symbolHighlightMat;
  }

  PaylineFx CreateParticles(Vector3 position) {
    if (_paylineParticlesPrefab != null) {
      var fx = GameObject.Instantiate(_paylineParticlesPrefab) as PaylineFx;
      if (fx != null) {
        fx._t.position = position;
        // When paylines are already shown, the effect is simplified instead of played.
        if (_arePaylinesShown) {
          fx.Simplify();
        } else {
          fx._fx.Play();
        }
        return fx;
      } else {
        FC.Debug.LogError("Payline fx is NULL");
      }
    } else {
      FC.Debug.LogError("Payline fx prefab is NULL");
    }
    // Returns null when the prefab is unset or is not a PaylineFx; the move, stop and destroy
    // helpers accept null.
    return null;
  }

  void DestroyAllParticles() {
    foreach (var fx in _paylineParticles) {
      GameObject.Destroy(fx);
    }
    _paylineParticles.Clear();
  }

  void DestroyParticles(PaylineFx fx) {
    if (fx != null) {
      // The effect is removed from the list first, so DestroyAllParticles will not touch it again.
      _paylineParticles.Remove(fx.gameObject);
      GameObject.Destroy(fx.gameObject);
    }
  }

  void StopParticles(PaylineFx fx) {
    if (fx == null) {
      return;
    }
    if (fx._fx != null) {
      fx._fx.Stop();
    }
  }

  void MoveParticlesTo(PaylineFx fx, Vector3 newPosition) {
    if (fx == null) {
      return;
    }
    // The effect's depth is forced to _paylineParticlesZ, while every payline position has z set
    // to 0.
    newPosition.z = _paylineParticlesZ;
    fx._t.position = newPosition;
  }
}
