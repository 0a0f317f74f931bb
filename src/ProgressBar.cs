/*
 * Stretches a bar along x between a minimum and maximum size, as a sliced sprite's width or a
 * transform's x scale, taking the maximum from the bar's current size on first use.
 */
using UnityEngine;

public class ProgressBar : MonoBehaviour
{
    public Transform _barT;
    public tk2dSlicedSprite _bar;
    public float _minSize;
    public float _maxSize;

    private float _barSize;

    public void Init() {
        if (_bar != null)
            _barSize = _bar.dimensions.x;

        // When both targets are set, the transform's x scale overrides the sprite width.
        if (_barT != null)
            _barSize = _barT.localScale.x;

        _maxSize = _barSize;
    }

    public void SetValue(float percent) {

        if (_maxSize == 0f)
            Init();

        // Lerp clamps percent to 0..1; with min 0, max 200 and 0.5 this gives 100.
        var calcSize = Mathf.Lerp(_minSize, _maxSize, percent);

        if(_bar != null) {
            _bar.dimensions = new Vector2(calcSize, _bar.dimensions.y);
            _bar.transform.localScale = new Vector3(1f,1f,1f);
        }

        if (_barT != null) {
            Vector3 v = new Vector3(calcSize, _barT.localScale.y, _barT.localScale.z);
            _barT.localScale = v;
        }
    }
}
