/*
 * Plays the same 25-frames-per-second tile flipbook through one material shared by every instance,
 * counting hits on frame endAnim and removing the object once the count reaches three; StopEarly
 * makes the next hit the last. The material is copied from the first instance's renderer in Awake
 * and reused by later ones.
 */
using UnityEngine;


public class AnimEdges : MonoBehaviour {

    public int         uvAnimationTileX = 8;
    public int         uvAnimationTileY = 2;
    public int         endAnim = 16;

    private float      framesPerSecond  = 25f;
    private float      time;
    private int        cycles;

    static public Material  _mat;

    void Awake() {
        var size   = new Vector2(1.0f / uvAnimationTileX, 1.0f / uvAnimationTileY);
        
        var uIndex = 0;
        var vIndex = 0;

        var offset = new Vector2(uIndex * size.x, 1.0f - size.y - vIndex * size.y);

        // Static, so all instances drive one offset; DontSave keeps the copied material out of
        // saved scenes.
        if (_mat == null) {
            _mat = new Material(GetComponent<Renderer>().material);
            _mat.hideFlags = HideFlags.DontSave;
        }
        

        GetComponent<Renderer>().material   = _mat;
        _mat.mainTextureOffset              = offset;
        _mat.mainTextureScale               = size;
    }

    public void StopEarly() {
        cycles = 3;
    }

    void Update() {
        time += Time.deltaTime;

        int index = (int)(time * framesPerSecond);
                        
        index %= uvAnimationTileX * uvAnimationTileY;
        
        Vector2 size   = new Vector2(1.0f / uvAnimationTileX, 1.0f / uvAnimationTileY);
        int     uIndex = index % uvAnimationTileX;
        int     vIndex = index / uvAnimationTileX;
        
        Vector2 offset = new Vector2(uIndex * size.x, 1.0f - size.y - vIndex * size.y);

        _mat.mainTextureOffset = offset;
        _mat.mainTextureScale = size;

        // endAnim is wrapped to the tile count, so 16 with 8x2 tiles matches frame 0. When the
        // application is not playing, the count and time restart instead of destroying the object.
        if (index == endAnim % (uvAnimationTileX * uvAnimationTileY)) {
            cycles++;
            if (cycles >= 3) {
                if (Application.isPlaying) {
                    Destroy(gameObject);
                }
                else {
                    cycles = 0;
                    time   = 0;
                }
            }
        }

    }
}
