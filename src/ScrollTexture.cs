/*
 * Animates a material each frame. The texture offset scrolls by scrollSpeed per second and is kept
 * within one tile. The texture scale pulses as a sine around tile_sine_init_scale, completing one
 * cycle every tile_sine_duration seconds.
 */
using UnityEngine;
using DG.Tweening;

public class ScrollTexture : MonoBehaviour
{
    [SerializeField] private Material material;
    [SerializeField] private Vector2 scrollSpeed;

    [SerializeField] private float tile_sine_duration;
    [SerializeField] private float tile_sine_init_scale;
    [SerializeField] private float tile_sine_magnetude_scale;

    private float progress = 0;
    
    void Update()
    {
        material.mainTextureOffset += scrollSpeed * Time.deltaTime;
        material.mainTextureOffset = Wrap( material.mainTextureOffset );

        var v = 1f/tile_sine_duration;
        progress += Time.deltaTime * v;
        
        material.mainTextureScale = (Vector2.one * tile_sine_init_scale) + (Mathf.Sin( progress * 2f * Mathf.PI ) * Vector2.one * tile_sine_magnetude_scale);
    }

    private Vector2 Wrap( Vector2 v )
    {
        // Because % keeps the sign, negative offsets stay between -1 and 0.
        return new Vector2( v.x % 1f, v.y % 1f );
    }
}
