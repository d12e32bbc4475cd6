/*
 * Applies rope skins from a ScriptableObject list to LineRenderers and scrolls the texture of the
 * player's rope when its skin is animated. Awake registers the static instance and caches the
 * rope's renderer. Start then gathers the renderer under each AI and gives each one the skin at
 * list index 4. SetRopeSkin by name finds the index for the player's rope, while the index
 * overload writes width, texture, tint and tiling, and sets the animation state that Update reads
 * each frame only for the player's rope.
 */
using UnityEngine;

public class RopeManager : MonoBehaviour
{
    /// <summary>
    /// The last RopeManager to run Awake is the one stored here.
    /// </summary>
    public static RopeManager Instance;
    [field: SerializeField] public RopeScriptableObject RopeScriptableObjectManager { get; private set; }
    
    [field:SerializeField] public GameObject Rope { get; private set; }

    LineRenderer ropeLineRenderer;
    /// <summary>
    /// Texture offset accumulated across frames; each axis goes back to 0 once it reaches 1.
    /// </summary>
    float offsetX;
    float offsetY;
    /// <summary>
    /// Speed and direction are copied from the player's current animated skin, and their product is
    /// the offset change per second.
    /// </summary>
    float currentRopeSpeedOffset = 0;
    float currentOffsetDirectionX = 0;
    float currentOffsetDirectionY = 0;
    /// <summary>
    /// True only while the player's rope wears an animated skin.
    /// </summary>
    bool IsAnimated = false;

    LineRenderer[] ai_line_renderers;

    private void Awake()
    {
        Instance = this;
        ropeLineRenderer = Rope.GetComponent<LineRenderer>();
    }

    void Start()
    {
        AI[] ais = FindObjectsOfType<AI>();
        ai_line_renderers = new LineRenderer[ais.Length];

        for (int i = 0; i < ais.Length; i++)
        {
            // Takes the first LineRenderer found on the AI or its children.
            ai_line_renderers[i] = ais[i].GetComponentInChildren<LineRenderer>(); 
        }

        SetAiRandomLineRenderers();
    }

    private void Update()
    {

        if (IsAnimated)
        {
            RopeOffsetAnimation();
        }
    }

    void SetAiRandomLineRenderers()
    {
        for (int i = 0; i < ai_line_renderers.Length; i++)
        {
            SetRopeSkin(ai_line_renderers[i], 4);
        }
    }

    void RopeOffsetAnimation()
    {
        // With speed 0.5 and direction (1, 0), offsetX grows by 0.5 per second, so at 60 fps each
        // frame adds about 0.0083.
        offsetX += Time.deltaTime * currentOffsetDirectionX * currentRopeSpeedOffset;
        offsetY += Time.deltaTime * currentOffsetDirectionY * currentRopeSpeedOffset;

        // Subtracting the value from itself sets the axis to exactly 0 once it reaches 1.
        if (offsetX >= 1f)
        {
            offsetX -= offsetX;
        }
        if (offsetY >= 1f)
        {
            offsetY -= offsetY;
        }

        // Only the main texture offset changes here; the tint and tiling set by SetRopeSkin stay
        // as they are.
        ropeLineRenderer.material.SetTextureOffset("_MainTex", new Vector2(offsetX, offsetY));
    }

    void ResetRopeSkinMaterialProperties(Material RopeSkinMaterial)
    {
        // Clears the skin asset's tint and texture before it is assigned, and SetRopeSkin then
        // writes the skin's own values.
        RopeSkinMaterial.SetColor("_Color", Color.white);
        RopeSkinMaterial.SetTexture("_MainTex", null);
    }

    public void SetRopeSkin(string _s_unique_name)
    {
        // Linear search by name: the first match wins, and an unknown name leaves the rope
        // unchanged.
        for (int i = 0; i < RopeScriptableObjectManager.RopeSkinList.Count; i++)
        {

            if (RopeScriptableObjectManager.RopeSkinList[i].name == _s_unique_name)
            {
                SetRopeSkin(ropeLineRenderer, i);
                return;
            }
        }
    }

    public void SetRopeSkin(LineRenderer _rope_line_renderer,int _i_ropeSkinIndex)
    {
        // The index must lie inside RopeSkinList or the indexer throws.
        RopeSkin ropeSkin = RopeScriptableObjectManager.RopeSkinList[_i_ropeSkinIndex];
        ResetRopeSkinMaterialProperties(ropeSkin.ropeMaterial);
        // The material is assigned first so the texture, tint and tiling writes below land on the
        // new material.
        _rope_line_renderer.material = ropeSkin.ropeMaterial;
        _rope_line_renderer.widthCurve = ropeSkin.RopeWidth;
        _rope_line_renderer.widthMultiplier = ropeSkin.RopeWidthMultiplier;
       
        _rope_line_renderer.material.SetTexture("_MainTex", ropeSkin.materialMainTexture);
        _rope_line_renderer.material.SetColor("_Color", ropeSkin.tint);
        _rope_line_renderer.material.mainTextureScale = ropeSkin.mat_tiling;

        if (ropeSkin.isAnimated)
        {
            Debug.Log("RopeAnimated");
            // Animated skins always tile, whatever their lineRenderertextureMode, so the scrolled
            // offset repeats along the rope.
            _rope_line_renderer.textureMode = LineTextureMode.Tile;
            // AI ropes get the tiled look but leave the animation state alone, because Update
            // scrolls only ropeLineRenderer.
            if (_rope_line_renderer != ropeLineRenderer) { return; }
            IsAnimated = true;
            currentRopeSpeedOffset = ropeSkin.offsetSpeed;
            currentOffsetDirectionX = ropeSkin.offsetDirection.x;
            currentOffsetDirectionY = ropeSkin.offsetDirection.y;
        }
        else
        {
            // Only a static skin on the player's rope stops the animation; skinning an AI rope
            // never clears it.
            if (_rope_line_renderer == ropeLineRenderer) { IsAnimated = false; }

            //Stretch Logic
            if (ropeSkin.lineRenderertextureMode == RopeSkin.LineRendererTextureMode.Stretch)
            {
                _rope_line_renderer.textureMode = LineTextureMode.Stretch;
            }

            //Tile Logic
            if (ropeSkin.lineRenderertextureMode == RopeSkin.LineRendererTextureMode.Tile)
            {
                // If the skin's mode is neither Stretch nor Tile, the renderer keeps its earlier
                // texture mode.
                _rope_line_renderer.textureMode = LineTextureMode.Tile;
            }

        }
    }
  
    public void ShowRopeInShop(bool _b)
    {
        // The renderer is still null before Awake, so the call does nothing then.
        if (ropeLineRenderer == null)
        {
            return;
        }

        if (_b)
        {
            // Two fixed points stand the rope upright as a vertical segment 11.4 units long (28.0
            // minus 16.6) for the shop view.
            ropeLineRenderer.SetPosition(0, new Vector3(-2.5f, 16.6f, -112.6612f));
            ropeLineRenderer.SetPosition(1, new Vector3(-2.5f, 28.0f, -112.6612f));
        }
        else
        {
            // Both points collapse to the origin, giving the rope zero length.
            ropeLineRenderer.SetPosition(0, Vector3.zero);
            ropeLineRenderer.SetPosition(1, Vector3.zero);
        }

    }

}
