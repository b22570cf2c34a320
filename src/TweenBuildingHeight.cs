/*
 * Makes a building rise into view by driving "_Height" on a per-renderer material copy switched to
 * an under-construction shader. Begin sets the tween up, OnUpdate writes the height each frame and
 * restores the original shared material at the end, and ResetShader turns construction shaders
 * back into finished ones.
 */
using UnityEngine;

/// <summary>
/// Tween the visible height of a building under construction.
/// </summary>

[RequireComponent(typeof(Renderer))]
public class TweenBuildingHeight : UITweener
{
	Renderer mRen;
	Material mMat;
	Material mOriginalMat;
	Shader mOriginalShader;
	static Shader mBuild0;
	static Shader mBuild1;
	static Shader mBuild2;
	static Shader mConst0;
	static Shader mConst1;
	static Shader mConst2;

	float mCurrent;
	float mFrom;
	float mTo = 4f;
	float mHeight = 4f;

	/// <summary>
	/// Interpolate the height.
	/// </summary>

	protected override void OnUpdate (float factor, bool isFinished)
	{
		// Example: mFrom 0, mTo 1, mHeight 10 and factor 0.5 give a _Height of 5.
		mCurrent = Mathf.Lerp(mFrom, mTo, factor) * mHeight;
		mMat.SetFloat("_Height", mCurrent);
		// The instanced copy is destroyed only if it differs from the restored original.
		if (factor == 1f && isFinished) { mRen.sharedMaterial = mOriginalMat; if (mMat != mOriginalMat) Destroy(mMat); }
	}

	static public TweenBuildingHeight Begin (GameObject go, float duration, float from = 0f, float to = 1f)
	{
		TweenBuildingHeight comp = Begin<TweenBuildingHeight>(go, duration);
		comp.mTo = to;
		comp.mRen = go.renderer;
		if (mConst0 == null) CacheShaders();

		// The first Begin records the original shared material, and later calls continue from the
		// last written height.
		if (comp.mOriginalMat == null)
		{
			comp.mFrom = from;
			comp.mOriginalMat = comp.mRen.sharedMaterial;
		}
		else
		{
			comp.mFrom = comp.mCurrent;
		}

		Bounds b = comp.mRen.bounds;
		// Example: bounds max.y 12 and position.y 2 give a height of 10.
		comp.mHeight = b.max.y - comp.transform.position.y;

		comp.mMat = comp.mRen.material;

		if (comp.mMat.shader == mBuild0) comp.mMat.shader = mConst0;
		else if(comp.mMat.shader == mBuild1) comp.mMat.shader = mConst1;
		else if (comp.mMat.shader == mBuild2) comp.mMat.shader = mConst2;
		else if (comp.mMat.shader == mConst0) comp.mOriginalMat.shader = mBuild0;
		else if (comp.mMat.shader == mConst1) comp.mOriginalMat.shader = mBuild1;
		else if (comp.mMat.shader == mConst2) comp.mOriginalMat.shader = mBuild2;

		if(References.instance != null && References.instance.planksTexture != null) comp.mMat.SetTexture("_WoodTex", References.instance.planksTexture);


		// A zero or negative duration jumps to the end and disables the tween.
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}

	static private void CacheShaders()
	{
		mBuild0 = Shader.Find("Windward/Building");
		mBuild1 = Shader.Find("Windward/Diffuse Bump AO");
		mBuild2 = Shader.Find("Windward/Diffuse Bump AO2");
		mConst0 = Shader.Find("Windward/Under Construction");
		mConst1 = Shader.Find("Windward/Under Construction Bump AO");
		mConst2 = Shader.Find("Windward/Under Construction Bump AO2");
	}

	static public void ResetShader(GameObject go)
	{
		Renderer r = go.renderer;
		if (r == null) return;

		Material mat = r.material;

		if (mConst0 == null) CacheShaders();
	
		if (mat.shader == mConst0) mat.shader = mBuild0;
		else if (mat.shader == mConst1) mat.shader = mBuild1;
		else if (mat.shader == mConst2) mat.shader = mBuild2;
	}
}
