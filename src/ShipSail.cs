using UnityEngine;

/// <summary>
/// This script attached to the sail handles its animation with cloth.
/// </summary>

[ExecuteInEditMode]
public class ShipSail : MonoBehaviour
{
    /// <summary>
    /// External strength is the maximum reaction to the wind.
    /// </summary>

    [Range(0f, 50f)] public float externalStrength = 50f;

    /// <summary>
    /// Random strength is the wind direction variation.
    /// </summary>

	[Range(0f, 50f)] public float randomStrength = 10f;
    public bool calculateCoefficients;

    public enum AnchorSide
    {
        None,
        Left,
        Right,
        Back,
        Front,
        Up,
        Down,
    }

    /// <summary>
    /// The side at which the sail will be attached.
    /// </summary>
    public AnchorSide anchorSide = AnchorSide.Right;

    /// <summary>
    /// Specify whether this sail is designed to be attached to a mast or not.
    /// </summary>
    public bool hasMast;

    /// <summary>
    /// Amount of slack permitted on the sail.
    /// </summary>

	[Range(0f, 1f)] public float slack = 1f;

    /// <summary>
    /// Disable the cloth while the sail is being repositioned.
    /// </summary>

    public void OnRepositionStart ()
    {
        if (mCloth != null) mCloth.enabled = false;
    }

    /// <summary>
    /// Re-enable the cloth.
    /// </summary>

    public void OnRepositionEnd ()
    {
        if (mEnabled && mCloth != null)
        {
            mCloth.enabled = true;
        }
    }

    /// <summary>
    /// Enable or disable the sails.
    /// </summary>

    void SetVisible (bool vis)
    {
        if (!mRb.isKinematic && mCloth != null)
        {
            mCloth.externalAcceleration = Vector3.zero;
            mCloth.randomAcceleration = Vector3.zero;
        }

        if (vis)
        {
            if (mCloth != null) mCloth.enabled = true;
            mRen.enabled = true;
        }
        else if (mCloth != null) mCloth.enabled = false;
    }

    [System.NonSerialized] protected Transform mTrans;
    [System.NonSerialized] protected Renderer mRen;
    [System.NonSerialized] protected Cloth mCloth;
    [System.NonSerialized] protected GameShip mShip;
    [System.NonSerialized] protected Material[] mMats;
    [System.NonSerialized] protected Rigidbody mRb;
    [System.NonSerialized] bool mInstance;
    [System.NonSerialized] bool mEnabled = true;
    [System.NonSerialized] Texture2D mCachedSail;
    [System.NonSerialized] Texture2D mCachedSymbol;
    [System.NonSerialized] string mLastSymName;
    [System.NonSerialized] bool mLastDark = true;

    /// <summary>
    /// Cache the transform, renderer, and the cloth.
    /// </summary>

    void Awake() 
    { 
        mTrans = transform; 
        mRen = GetComponent<Renderer>(); 
        mCloth = GetComponent<Cloth>();

        if (Application.isPlaying && GraphicsQuality.level < 0.01f)
        {
            Destroy(mCloth);
            mCloth = null;
        }
    }

    void OnEnable () 
    {
		GraphicsQuality.onChange += OnGraphics;
        mInstance = Application.isPlaying;
        
        if (mRen != null)
            mMats = mInstance ? mRen.materials : mRen.sharedMaterials;

        mShip = NGUITools.FindInParents<GameShip>(gameObject);
        mRb = mShip.rigidbody;
    }

    void OnDisable ()
    {
        GraphicsQuality.onChange -= OnGraphics;
    }

    void OnApplicationFocus (bool focus)
    {
        if (focus && Application.isPlaying)
        {
            if (TNServerInstance.isActive && TNManager.players.size == 0)
                OnGraphics(0f);
        }
    }

    void OnGraphics (float level)
    {
        mEnabled = false;

        if (mCloth != null)
        {
            if (mRen != null) mRen.enabled = false;
            mCloth.externalAcceleration = Vector3.zero;
            mCloth.randomAcceleration = Vector3.zero;
            mCloth.enabled = false;
        }
    }

    void OnDestroy ()
    {
        if (mInstance && mMats != null)
        {
            for (int i = 0, imax = mMats.Length; i < imax; ++i)
            {
                if (mMats[i]) Destroy(mMats[i]);
            }
        }

        mInstance = false;
        mMats = null;
    }

    /// <summary>
    /// Apply the morph and turn off the cloth's world acceleration and velocity scales.
    /// </summary>
    void Start()
    {
        if (!Application.isPlaying) return;

        if (mCloth != null)
        {
            SkinnedCloth sc = mCloth as SkinnedCloth;
            
            if (sc != null)
            {
                if (anchorSide != AnchorSide.None)
                {
                    // Apply the morphing
                    SailMorpher.Morph(sc, anchorSide, calculateCoefficients, slack, hasMast);
                }

                sc.worldAccelerationScale = 0f;
                sc.worldVelocityScale = 0f;
            }
        }
    }

    /// <summary>
    /// We don't want the cloth to simulate when the sails are not rendered.
    /// </summary>

    void Update()
    {
        if (Application.isPlaying)
        {
            bool shouldEnable = Time.timeScale != 0f && !mRb.isKinematic;

            if (mEnabled != shouldEnable)
            {
                mEnabled = shouldEnable;
                SetVisible(mEnabled);
            }
            else if (mEnabled && mCloth != null)
            {
                Vector3 windDir;
                float windStrength;
                GameWind.GetAt(mTrans.position, out windDir, out windStrength, false);
                Vector3 v = windDir * windStrength;

                // Update the forces
                mCloth.externalAcceleration = v * externalStrength;
                mCloth.randomAcceleration = v * randomStrength;
            }
        }
    }

    /// <summary>
    /// Prepare the material(s) of the sail before it's rendered.
    /// </summary>

    protected virtual void OnWillRenderObject()
    {
        if (mShip != null && mMats != null)
        {
            float sh = mShip.secondaryHealth;
            float cutoff = Mathf.Lerp(0.6f, 0f, sh);
            Color color = mShip.sailColor0;
            Color symbol = mShip.sailColor1;
            bool isDark = (((color.r + color.g + color.b) * 0.334f) < 0.5f);

            if (mCachedSail == null || mLastDark != isDark)
            {
                mLastDark = isDark;
                mCachedSail = GameConfig.GetSails(isDark ? "Dark" : "Light");
            }

            if (mCachedSymbol == null || mLastSymName != mShip.symbolTex)
            {
                mLastSymName = mShip.symbolTex;
                mCachedSymbol = GameConfig.GetSymbol(mShip.symbolTex);
            }

            for (int i = 0; i < mMats.Length; ++i)
            {
                Material mat = mMats[i];
                if (mat == null) continue;
                mat.SetFloat("_Cutoff", cutoff);
                mat.SetColor("_Color", color);
                mat.SetColor("_Symbol", symbol);
                mat.SetTexture("_SymbolMap", mCachedSymbol);
                mat.mainTexture = mCachedSail;
            }
        }
        else
        {
            Shader.SetGlobalColor("_Color", Color.white);
            Shader.SetGlobalColor("_Symbol", Color.black);
        }
    }

    public void DestroyCloth ()
    {
        if (mCloth != null)
        {
            SkinnedMeshRenderer sk = renderer as SkinnedMeshRenderer;
            sk.updateWhenOffscreen = false;
            sk.enabled = false;
            mCloth.enabled = false;
            sk.sharedMesh = null;
            sk.sharedMaterials = new Material[0];
            Transform t = transform;
            transform.parent = Drararix.DynamicRoot.instance.transform;
            t.position = new Vector3(0f, 100f, 0f);
            mCloth = null;
            Destroy(this);
        }
    }
}
