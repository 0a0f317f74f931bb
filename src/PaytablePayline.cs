/*
 * Draws one payline diagram: Set shows only the child layout whose reel config matches, writes the
 * line number, and tints each cell whose row matches the payline's row for its group. Cells sit in
 * _parts in consecutive groups of columnCount, one group per pos entry.
 */
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;


public class PaytablePayline : MonoBehaviour {

    [HideInInspector]
    public Transform  _t;

    public Layout[]   _layouts;
    public Image      _bg;
    public TextBoxProxy _text;

    void Awake() {
        _t = transform;
    }

    public void Set(int index, SlotReelModel.ReelConfigId config, int[] pos, Color color) {
        Layout layout = null;
        foreach (var l in _layouts) {
            if (l._config == config) {
                layout = l;
                l._root.gameObject.SetActive(true);
            }
            else {
                l._root.gameObject.SetActive(false);
            }
        }

        // Returns before the number or colours are set when no layout matches.
        if (layout == null) {
            FC.Debug.LogError("Layout is null or not supported : " + config);
            return;
        }

        _text.text = index.ToString();
        
        var columnCount = 3;
        
        switch (config) {
            case SlotReelModel.ReelConfigId.Config3x5:
                columnCount = 3;
            break;
            case SlotReelModel.ReelConfigId.Config4x5:
                columnCount = 4;
            break;
            case SlotReelModel.ReelConfigId.Config3x3:
                columnCount = 3;
            break;
        }

        // Example with columnCount 3: part 7 falls in group 2, row 1, and is tinted when pos[2] is
        // 1; other parts keep their colour.
        for (int i = 0; i < layout._parts.Length; i++) {
            var column = i / columnCount;
            var row    = i % columnCount;

            if (pos[column] == row) {
                layout._parts[i].color = color;
            }
        }
    }

    [System.Serializable]
    public class Layout {
        public SlotReelModel.ReelConfigId  _config;
        public Image[]           _parts;
        public Transform         _root;
    }

}
