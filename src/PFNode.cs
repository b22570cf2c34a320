using UnityEngine;

/// <summary>
/// One cell of the pathfinding grid: its grid coordinates, world position, the height range sampled around it,
/// whether it can be crossed, and the values the A* search keeps on it.
/// </summary>

public class PFNode
{
	// Grid coordinates
	public int x;
	public int y;

	// World position and the lowest and highest heights sampled around it
	public Vector3 pos;
	public float minHeight;
	public float maxHeight;

	// Whether the node can be crossed at all, and whether it can be reached from the grid's starting point
	public bool isValid = true;
	public bool isReachable = true;

	// Number of obstacles currently sitting on this node
	public int blockers = 0;

	// Search state: already visited, still in the open list, path costs and the node it was reached from
	public bool isActive = false;
	public bool isOpen = false;
	public int cost = 0;
	public int estimate = 0;
	public int total = 0;
	public PFNode previous;

	public PFNode (int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	/// <summary>
	/// Clear the search state before a new query.
	/// </summary>

	public void Reset ()
	{
		isActive = false;
		isOpen = false;
		cost = 0;
		estimate = 0;
		total = 0;
		previous = null;
	}

	/// <summary>
	/// Whether the node lies within the specified height range. The simple check only looks at the node's own height;
	/// the full check requires every height sampled around the node to be within the range.
	/// </summary>

	public bool IsWithinHeightRange (float min, float max, bool simple = false)
	{
		if (simple) return pos.y >= min && pos.y <= max;
		return minHeight >= min && maxHeight <= max;
	}

	/// <summary>
	/// Squared distance to the specified node in grid cells.
	/// </summary>

	public int SqrDistance (PFNode node)
	{
		int dx = node.x - x;
		int dy = node.y - y;
		return dx * dx + dy * dy;
	}
}
