using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A pathfinding request and its result: where from, where to, the height limits, and the path's nodes
/// from the start (index 0) to the end.
/// </summary>

public class PFQuery
{
	public delegate void OnStartCallback (bool active);
	public delegate void OnPathCallback (PFQuery query);

	// Request
	public Vector3 start;
	public Vector3 end;
	public float minHeight = float.MinValue;
	public float maxHeight = float.MaxValue;
	public bool ignoreObstacles = false;
	public bool simpleHeightCheck = false;
	public bool reachableCheck = false;

	// Called with 'true' when the search starts and 'false' when it ends, and with the query once the path is ready
	public OnStartCallback onStart;
	public OnPathCallback callback;

	// Whether the path reaches the requested end
	public bool canReachTarget = false;

	// Longest path kept
	const int maxNodes = 65536;

	// Grid layout, used to convert world positions into grid coordinates
	Vector2 mHalfSize;
	int mSpacing;
	Vector3 mOrigin;

	// Nodes in the order they were traced: from the end back to the start
	List<PFNode> mNodes = new List<PFNode>();

	public PFQuery (Vector2 halfSize, int spacing, Vector3 origin)
	{
		mHalfSize = halfSize;
		mSpacing = (spacing > 0) ? spacing : 1;
		mOrigin = origin;
	}

	/// <summary>
	/// Number of nodes on the path.
	/// </summary>

	public int nodeCount { get { return mNodes.Count; } }

	/// <summary>
	/// Forget the path.
	/// </summary>

	public void Clear ()
	{
		mNodes.Clear();
		canReachTarget = false;
	}

	/// <summary>
	/// Add the next node while tracing the path back from its end. The first node added is where the path ends,
	/// so the end becomes that node's position. Returns 'false' once the path is too long to keep.
	/// </summary>

	public bool AddNode (PFNode node)
	{
		if (mNodes.Count >= maxNodes) return false;

		if (mNodes.Count == 0)
		{
			end.x = node.pos.x;
			end.z = node.pos.z;
		}
		mNodes.Add(node);
		return true;
	}

	/// <summary>
	/// Node at the specified index along the path, 0 being the start. Indices below 0 give the first node,
	/// indices past the end give null.
	/// </summary>

	public PFNode GetNode (int index)
	{
		if (index < 0) index = 0;
		if (index >= mNodes.Count) return null;
		return mNodes[mNodes.Count - 1 - index];
	}

	/// <summary>
	/// Index of the path's node closest to the specified world position.
	/// </summary>

	public int GetClosestIndex (Vector3 pos)
	{
		int gx = Mathf.RoundToInt((pos.x - mOrigin.x + mHalfSize.x) / mSpacing);
		int gy = Mathf.RoundToInt((pos.z - mOrigin.z + mHalfSize.y) / mSpacing);
		int best = 0;
		int bestDist = int.MaxValue;

		for (int i = 0, imax = mNodes.Count; i < imax; ++i)
		{
			PFNode node = GetNode(i);
			int dx = node.x - gx;
			int dy = node.y - gy;
			int dist = dx * dx + dy * dy;

			if (dist < bestDist)
			{
				bestDist = dist;
				best = i;
			}
		}
		return best;
	}
}
