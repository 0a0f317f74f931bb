/*
 * Holds the project's layer names and resolves each one to a layer index on demand. Despite the
 * "Mask" names, the getters return LayerMask.NameToLayer indices, not bit masks, so use 1 << value
 * where a mask is needed; a name not defined in the project gives -1.
 */
using UnityEngine;

public static class Layers {
    public static string symbols = "Symbols";
    public static string ui = "svUI";
    public static string reels = "Reels";
    public static string reelsOverlay = "ReelsOverlay";
    public static string offScreenSymbols = "OffScreenSymbols";

    public static int symbolsLayerMask {
        get {
            return LayerMask.NameToLayer(symbols);
        }
    }

    public static int uiLayerMask {
        get {
            return LayerMask.NameToLayer(ui);
        }
    }

    public static int reelsLayerMask {
        get {
            return LayerMask.NameToLayer(reels);
        }
    }

    public static int reelsOverlayLayerMask {
        get {
            return LayerMask.NameToLayer(reelsOverlay);
        }
    }

    public static int offScreenSymbolsLayerMask {
        get {
            return LayerMask.NameToLayer(offScreenSymbols);
        }
    }
}
