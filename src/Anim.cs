/*
 * Plays a flipbook from a grid of tiles in the material's texture at 25 frames per second, setting
 * offset and scale to one tile each frame; at frame endAnim it sends LaunchParticles to the parent
 * and destroys itself.
 */
using UnityEngine;


public class Anim : MonoBehaviour {

    public int    uvAnimationTileX = 8;
    public int    uvAnimationTileY = 2;
    public int    endAnim = 13;

    float         framesPerSecond  = 25f;  
    float         time;
    Material      _mat;

    void Awake() {
        Vector2 size   = new Vector2(1.0f / uvAnimationTileX, 1.0f / uvAnimationTileY);
        int     uIndex = 0;
        int     vIndex = 0;
        
        Vector2 offset = new Vector2 (uIndex * size.x, 1.0f - size.y - vIndex * size.y);

        _mat = GetComponent<Renderer>().material;
        _mat.mainTextureOffset = offset;
        _mat.mainTextureScale = size;
    }

    void Update() {
        time += Time.deltaTime;

        int   index = (int)(time * framesPerSecond);
                                
        index %= uvAnimationTileX * uvAnimationTileY;
        
        Vector2 size   = new Vector2(1.0f / uvAnimationTileX, 1.0f / uvAnimationTileY);
        int     uIndex = index % uvAnimationTileX;
        int     vIndex = index / uvAnimationTileX;
        
        // Example with 8x2 tiles: index 10 gives uIndex 2, vIndex 1 and offset (0.25, 0); row 0
        // sits at the top because v starts at the bottom of the texture.
        Vector2 offset = new Vector2(uIndex * size.x, 1.0f - size.y - vIndex * size.y);

        _mat.mainTextureOffset = offset;
        _mat.mainTextureScale = size;

        if (index == endAnim) {
            transform.parent.SendMessage("LaunchParticles");
            Destroy(gameObject);
        }
    }
}
