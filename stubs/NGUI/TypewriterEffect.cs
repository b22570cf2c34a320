// Stand-in for NGUI's TypewriterEffect (NGUI can't be had here): written from the game's calls.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reveals the label's text a few characters a second. Nothing is drawn here, so the label keeps its whole text; the effect
/// only counts the revealed characters in simulated time and runs onFinished when all are shown.
/// </summary>

public class TypewriterEffect : MonoBehaviour
{
	/// <summary>
	/// The effect whose onFinished is running.
	/// </summary>

	static public TypewriterEffect current;

	public int charsPerSecond = 20;

	/// <summary>
	/// Delegates run when the whole text is revealed.
	/// </summary>

	public List<EventDelegate> onFinished = new List<EventDelegate>();

	bool mActive = false;
	float mRevealed = 0f;

	/// <summary>
	/// Whether the text is still being revealed.
	/// </summary>

	public bool isActive { get { return mActive; } }

	/// <summary>
	/// Number of characters revealed so far.
	/// </summary>

	public int revealedCount { get { return Mathf.FloorToInt(mRevealed); } }

	/// <summary>
	/// Start revealing the text from its first character.
	/// </summary>

	public void ResetToBeginning ()
	{
		mRevealed = 0f;
		mActive = true;
	}

	/// <summary>
	/// Reveal the whole text now.
	/// </summary>

	public void Finish ()
	{
		if (!mActive) return;
		mActive = false;
		mRevealed = TextLength();
		TypewriterEffect prev = current;
		current = this;
		try { EventDelegate.Execute(onFinished); }
		finally { current = prev; }
	}

	int TextLength ()
	{
		UILabel lbl = GetComponent<UILabel>();
		return (lbl != null) ? lbl.processedText.Length : 0;
	}

	void OnEnable () { if (!mActive) ResetToBeginning(); }

	void Update ()
	{
		if (!mActive) return;
		mRevealed += Mathf.Max(1, charsPerSecond) * Time.deltaTime;
		if (mRevealed >= TextLength()) Finish();
	}
}
