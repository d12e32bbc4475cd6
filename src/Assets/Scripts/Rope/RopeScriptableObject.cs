/*
 * Defines an asset type, created from the editor's Create menu, that holds a list of serializable
 * rope skin entries. Each entry bundles a material, texture, tint, tiling, texture mode, width
 * curve with multiplier, and optional offset scrolling settings. Every setting can be edited in
 * the Inspector but is read-only from other code.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "RopeSkinManager", menuName = "RopeSkinManager", order = 1)]
public class RopeScriptableObject : ScriptableObject
{
    public List<RopeSkin> RopeSkinList = new List<RopeSkin>();

 
}
[System.Serializable]
public class RopeSkin
{
    public enum LineRendererTextureMode { Tile, Stretch }

    /// <summary>
    /// Putting SerializeField on the auto-property's backing field lets Unity save and show the
    /// value, while the private setter stops other code from changing it.
    /// </summary>
    [field: SerializeField] public bool isAnimated { get; private set; } = false;
    [field: SerializeField] public float offsetSpeed { get; private set; } = 0;
    [field: SerializeField] public string name { get; private set; } = "NewRopeSkin";
    [field: SerializeField] public Material ropeMaterial { get; private set; }
    [field: SerializeField] public Vector2 offsetDirection { get; private set; } = new Vector2(0, 0);
    
    [field: SerializeField] public Vector2 mat_tiling { get; private set; } = new Vector2(1, 1);
    [field: SerializeField] public LineRendererTextureMode lineRenderertextureMode { get; private set; } = LineRendererTextureMode.Stretch;

    [field: SerializeField] public Color tint { get; private set; } = new Color(1, 1, 1, 1);
    [field: SerializeField] public float RopeWidthMultiplier { get; private set; } = 1f;
    [field: SerializeField] public AnimationCurve RopeWidth { get; private set; } = new AnimationCurve();     
    [field: SerializeField] public Texture2D materialMainTexture { get; private set; }  
}
