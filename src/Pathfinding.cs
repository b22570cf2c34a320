using UnityEngine;
using System;
using System.Threading;

/// <summary>
/// Thread-based pathfinding.
/// </summary>

[AddComponentMenu("Common/Pathfinding")]
public class Pathfinding : MonoBehaviour
{
    // Static instance reference
    public static Pathfinding instance;

    Vector2 mHalfSize = Vector2.zero;

    // Number of nodes on each axis
    int mCountX;
    int mCountY;
    PFNode[,] mNodes;

    BetterList<PFQuery> mUnused = new BetterList<PFQuery>();
    BetterList<PFQuery> mWaiting = new BetterList<PFQuery>();
    BetterList<PFQuery> mFinished = new BetterList<PFQuery>();

    PFNode mStart;
    PFNode mEnd;
    BetterList<PFNode> mOpen = new BetterList<PFNode>();
    BetterList<PFNode> mClosed = new BetterList<PFNode>();
    bool mQueriesWaiting = false;
    bool mQueriesReady = false;
    bool mGenerate = false;

    // What layers to use for linecast collision checks during generation
    public LayerMask layerMask = -1;

    // General settings
    public Vector2 size = new Vector2(40f, 40f);
    public int spacing = 3;
    public bool diagonalMovement = true;
    public bool globalPathfinding = false;
    public Vector3 startingPos = Vector3.zero;
    public bool showNodes = false;
    public float reachableMinHeight = float.MinValue;
    public float reachableMaxHeight = float.MaxValue;

    // Pathfinding thread
    Thread mThread;

    // Cached variables
    Vector3 cachedPosition;
    Terrain mTerrain;
    bool mHasTerrain = false;
    float mTerrainOffset;

    [NonSerialized]
    bool mSimple = true;

    public bool isValid { get { return mNodes != null && mNodes.Length > 0; } }

    public bool isEnclosed
    {
        get
        {
            int xMax = mCountX - 1;
            int yMax = mCountY - 1;

            for (int x = 0; x <= xMax; ++x)
            {
                if (mNodes[x, 0].isValid) return false;
                if (mNodes[x, yMax].isValid) return false;
            }

            // Rows 0 and yMax were checked above, so this walks the side columns short of yMax.
            // Requires a generated grid.
            for (int y = 0; y < yMax; ++y)
            {
                if (mNodes[0, y].isValid) return false;
                if (mNodes[xMax, y].isValid) return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Mark the entire set of paths as CHANGED. Useful for Navigation.
    /// </summary>

    public void Invalidate() { mGenerate = true; }

    /// <summary>
    /// Grid-style estimation of distance with no obstacles involved.
    /// </summary>

    static public int GetEstimate(int sx, int sy, int fx, int fy)
    {
        int x = Mathf.Abs(sx - fx);
        int y = Mathf.Abs(sy - fy);
        // Octile distance in tenths, with 10 per straight step and 14 per diagonal step (about
        // 10·√2). For dx=5, dy=2 this is 14·2 + 10·3 = 58.
        return (x > y) ? 14 * y + 10 * (x - y) : 14 * x + 10 * (y - x);
    }

    /// <summary>
    /// Faster Estimate method that will properly estimate distances to unreachable nodes.
    /// </summary>

    public int GetOverestimate(int sx, int sy, int fx, int fy)
    {
        int x = Mathf.Abs(sx - fx);
        int y = Mathf.Abs(sy - fy);
        int diff = 0;

        if (x > y) diff = 14 * y + 10 * (x - y);
        else diff = 14 * x + 10 * (y - x);
        // Doubling makes the estimate larger than the true remaining cost, so the search expands
        // fewer nodes but the path is not guaranteed to be the shortest. For dx=5, dy=2 this gives
        // 116 instead of 58.
        return diff << 1;
    }

    /// <summary>
    /// Mark this instance as the global instance for pathfinding.
    /// </summary>

    void OnEnable() { if (globalPathfinding) instance = this; }

    /// <summary>
    /// Notification sent out when the component gets disabled.
    /// </summary>

    void OnDisable()
    {
        if (mThread != null)
        {
            // Clearing the reference makes ThreadUpdate leave its loop on its next check.
            mThread = null;
        }
        if (instance == this) instance = null;
    }

    /// <summary>
    /// Create a grid of following the specified on/off states.
    /// </summary>

    public void SetGrid(bool[,] states)
    {
        lock (mLock)
        {
            // Spacing 1 and a zero half-size make node indices equal node positions.
            spacing = 1;
            mHalfSize = Vector2.zero;

            mCountX = states.GetLength(0);
            mCountY = states.GetLength(1);
            mNodes = new PFNode[mCountX, mCountY];
            // Clearing the flag keeps a pending Invalidate from replacing this grid on the next
            // access.
            mGenerate = false;

            for (int x = 0; x < mCountX; ++x)
            {
                for (int y = 0; y < mCountY; ++y)
                {
                    PFNode node = new PFNode(x, y);
                    node.pos = new Vector3(x, 0, y);
                    node.minHeight = 0f;
                    node.maxHeight = 0f;
                    node.isValid = states[x, y];
                    mNodes[x, y] = node;
                }
            }
        }
    }

    /// <summary>
    /// Using the current settings and rules, generate a grid.
    /// </summary>

    [ContextMenu("Regenerate")]
    public void GenerateGrid() { Generate(mSimple); }

    /// <summary>
    /// Using the current settings and rules, generate a grid.
    /// </summary>

    public void Generate(bool simple)
    {
        mGenerate = false;
        // All world-to-grid conversions use this snapshot, so moving the transform later has no
        // effect until the next generation.
        cachedPosition = transform.position;

        mTerrain = Terrain.activeTerrain;

        if (mTerrain != null)
        {
            mHasTerrain = true;
            // SampleHeight is relative to the terrain's own position, so its y is added back.
            mTerrainOffset = mTerrain.transform.position.y;
        }
        else mHasTerrain = false;

        lock (mLock)
        {
            // Generate the nodes
            if (simple) InternalGenerateSimple();
            else InternalGenerateAdvanced(startingPos);
            mGenerate = false;
        }
    }

    /// <summary>
    /// Generate the pathfinding grid.
    /// </summary>

    void InternalGenerateSimple()
    {
        mSimple = true;
        mHalfSize = size * 0.5f;
        // For size 40 and spacing 3, this gives round(13.33) = 13 nodes per axis. Node 0 sits 20
        // units before the centre, and node 12 sits 16 units after it.
        mCountX = Mathf.RoundToInt(size.x / spacing);
        mCountY = Mathf.RoundToInt(size.y / spacing);
        mNodes = new PFNode[mCountX, mCountY];

        // Offset 
        Vector3 pos = cachedPosition;
        pos.x -= mHalfSize.x;
        pos.z -= mHalfSize.y;
        float oz = pos.z;

        for (int x = 0; x < mCountX; ++x)
        {
            for (int y = 0; y < mCountY; ++y)
            {
                // Create a new pathfinding node
                PFNode node = new PFNode(x, y);
                node.pos = pos;

                // Try to validate it
                ValidateNode(node);
                mNodes[x, y] = node;
                // The grid's y index runs along world z.
                pos.z += spacing;
            }
            pos.x += spacing;
            pos.z = oz;
        }
    }

    /// <summary>
    /// Validate the specified node and sample the min/max height of its surroundings.
    /// </summary>

    bool ValidateNode(PFNode node)
    {
        float distance = spacing * 0.5f;

        // Sample the terrain
        if (mHasTerrain)
        {
            node.pos.y = mTerrain.SampleHeight(node.pos) + mTerrainOffset;
            node.minHeight = node.pos.y;
            node.maxHeight = node.pos.y;
            // Any collider on layerMask within half a spacing invalidates the node. The
            // surrounding heights are then not sampled.
            if (Physics.CheckSphere(node.pos, distance, layerMask))
            {
                node.isValid = false;
                return false;
            }
        }
        else
        {
            // Starting inverted lets the first hit set both bounds.
            node.maxHeight = float.MinValue;
            node.minHeight = float.MaxValue;
        }

        // Assume that it's valid at this point
        node.isValid = true;

        // Next sample the surrounding's min/max height
        float minX = node.pos.x - distance;
        float minZ = node.pos.z - distance;

        // Samples are 1 unit apart across the footprint. With spacing 3 that is 4 per axis, at
        // offsets -1.5, -0.5, 0.5 and 1.5, giving 16 samples.
        int steps = spacing + 1;
        // The rays start at a world height of 15 and reach 25 units down, so only surfaces between
        // 15 and -10 are sampled. This does not depend on the node's height.
        Vector3 pos = new Vector3(0f, 15f, 0f);
        RaycastHit hit;

        for (int z = 0; z < steps; ++z)
        {
            float pz = minZ + z;

            for (int x = 0; x < steps; ++x)
            {
                pos.x = minX + x;
                pos.z = pz;

                if (mHasTerrain)
                {
                    float height = mTerrain.SampleHeight(pos) + mTerrainOffset;
                    node.minHeight = Mathf.Min(node.minHeight, height);
                    node.maxHeight = Mathf.Max(node.maxHeight, height);
                }
                else if (Physics.Raycast(pos, Vector3.down, out hit, 25f, layerMask))
                {
                    node.minHeight = Mathf.Min(node.minHeight, hit.point.y);
                    node.maxHeight = Mathf.Max(node.maxHeight, hit.point.y);
                    node.isValid = false;
                }
            }
        }
        return node.isValid;
    }

    /// <summary>
    /// Advanced node generation creates a grid with dimmensions corresponding to the size, and then clears out all nodes that
    /// are not within max bounds of each other. This means that for various paths, different areas may be unreachable.
    /// </summary>

	void InternalGenerateAdvanced(Vector3 origin)
    {
        mSimple = false;
        mHalfSize = size * 0.5f;
        mCountX = Mathf.RoundToInt(size.x / spacing);
        mCountY = Mathf.RoundToInt(size.y / spacing);
        mNodes = new PFNode[mCountX, mCountY];

        // Offset 
        Vector3 pos = cachedPosition;
        pos.x -= mHalfSize.x;
        pos.z -= mHalfSize.y;
        float oz = pos.z;

        for (int x = 0; x < mCountX; ++x)
        {
            for (int y = 0; y < mCountY; ++y)
            {
                // Create a new pathfinding node
                PFNode node = new PFNode(x, y);
                node.pos = pos;
                node.isReachable = false;

                // Try to validate it
                ValidateNode(node);
                mNodes[x, y] = node;
                pos.z += spacing;
            }
            pos.x += spacing;
            pos.z = oz;
        }

		// Update all regions
        bool foundPassable = false;
		bool isPassable;
        // Nodes are not yet marked reachable, so reachability is not required here. If nothing is
        // found, the raw origin is used.
        PFNode closest = FindNodeInternal(origin, float.MinValue, -2f, out isPassable, true, false, true);
        if (closest != null) origin = closest.pos;
        startingPos = origin;
        // Clamping makes an origin outside the grid start the fill from the nearest edge node.
        var sx = Mathf.RoundToInt((origin.x - cachedPosition.x + mHalfSize.x) / spacing);
        var sy = Mathf.RoundToInt((origin.z - cachedPosition.z + mHalfSize.y) / spacing);

		sx = Mathf.Clamp(sx, 0, mCountX - 1);
		sy = Mathf.Clamp(sy, 0, mCountY - 1);

        PFNode start = mNodes[sx, sy];
        ValidateNode(start);
        mOpen.Clear();
        mClosed.Clear();
        mOpen.Add(start);

		for (;;)
		{
			if (mOpen.size == 0) break;

            // Get the first open node
			PFNode node = mOpen.buffer[0];
			mOpen.RemoveAt(0);
			mClosed.Add(node);
			node.isOpen = false;

            // Stats
            int cx = node.x;
            int cy = node.y;
            int xMin = cx - 1;
            int yMin = cy - 1;
            int xMax = cx + 2;
            int yMax = cy + 2;

            for (int y = yMin; y < yMax; ++y)
            {
                for (int x = xMin; x < xMax; ++x)
                {
                    if (x == cx && y == cy) continue;
                    if (x < 0 || y < 0 || x >= mCountX || y >= mCountY) continue;

                    PFNode pn = mNodes[x, y];
					// isActive keeps a node from being queued twice. Taking from the front of
					// mOpen makes this fill breadth-first.
					if (pn.isActive) continue;

					if (pn.isValid && pn.IsWithinHeightRange(reachableMinHeight, reachableMaxHeight))
					{
						foundPassable = true;
						pn.isReachable = true;
						pn.isActive = true;
						pn.isOpen = true;
						mOpen.Add(pn);
					}
					else if (!foundPassable)
					{
						foundPassable = pn.isValid;
						pn.isReachable = false;
						pn.isActive = true;
						pn.isOpen = true;
						mOpen.Add(pn);
					}
                }
            }
        }
    }

    /// <summary>
    /// Convenience function that returns the specified node.
    /// </summary>

    public PFNode GetNode(int x, int y)
    {
        // A pending Invalidate rebuilds the grid here. Out-of-range indices return null.
        if (mGenerate) GenerateGrid();
        if (x < 0 || x >= mCountX) return null;
        if (y < 0 || y >= mCountY) return null;
        return mNodes[x, y];
    }

    /// <summary>
    /// Find the nearest node to the specified position.
    /// </summary>

    public PFNode GetClosestNode(Vector3 pos)
    {
        if (mGenerate) GenerateGrid();
        // Example: with the centre at the origin, size 40 and spacing 3, x=5 maps to round(25/3) =
        // 8. Out-of-range positions clamp to edge nodes, so this never returns null once a grid
        // exists.
        int x = Mathf.RoundToInt((pos.x - cachedPosition.x + mHalfSize.x) / spacing);
        int y = Mathf.RoundToInt((pos.z - cachedPosition.z + mHalfSize.y) / spacing);
        x = Mathf.Clamp(x, 0, mCountX - 1);
        y = Mathf.Clamp(y, 0, mCountY - 1);
        return mNodes[x, y];
    }

    /// <summary>
    /// Get the closest node to the specified world position.
    /// </summary>

    public PFNode GetClosestNode(float x, float y)
    {
        if (mGenerate) GenerateGrid();
        var sx = Mathf.RoundToInt((x - cachedPosition.x + mHalfSize.x) / spacing);
        // The y parameter is a world z coordinate.
        var sy = Mathf.RoundToInt((y - cachedPosition.z + mHalfSize.y) / spacing);
        sx = Mathf.Clamp(sx, 0, mCountX - 1);
        sy = Mathf.Clamp(sy, 0, mCountY - 1);
        return mNodes[sx, sy];
    }

    /// <summary>
    /// Find the closest valid node to the specified position.
    /// </summary>

	public PFNode FindClosestValidNode(Vector3 pos, float minHeight, float maxHeight, bool simpleHeightCheck = false, bool mustBeReachable = false, bool ignoreObstacles = false)
    {
        if (mGenerate) GenerateGrid();
        lock (mLock)
        {
            bool isPassable;
			return FindNodeInternal(pos, minHeight, maxHeight, out isPassable, simpleHeightCheck, mustBeReachable, ignoreObstacles);
        }
    }

    /// <summary>
    /// Find the closest passable node to the specified position.
    /// </summary>

    public PFNode FindClosestPassableNode(Vector3 pos, float minHeight, float maxHeight, bool simpleHeightCheck = false, bool mustBeReachable = false, bool ignoreObstacles = false)
    {
        if (mGenerate) GenerateGrid();
        lock (mLock)
        {
            bool isPassable;
            PFNode node = FindNodeInternal(pos, minHeight, maxHeight, out isPassable, simpleHeightCheck, mustBeReachable, ignoreObstacles);
            // Passability is judged only on the node directly under pos. If that node is blocked,
            // null is returned even when a neighbour would have matched.
            return isPassable ? node : null;
        }
    }

    /// <summary>
    /// Find the nearest valid node near the specified position.
    /// </summary>

    PFNode FindNodeInternal(Vector3 pos, float minHeight, float maxHeight, out bool isPassable, bool simpleHeightCheck, bool reachable, bool ignoreObstacles)
    {
        if (mNodes == null || mNodes.Length == 0)
        {
            isPassable = false;
            return null;
        }

        pos.x += mHalfSize.x - cachedPosition.x;
        pos.z += mHalfSize.y - cachedPosition.z;
        int x = Mathf.RoundToInt(pos.x / spacing);
        int y = Mathf.RoundToInt(pos.z / spacing);
        int sx = Mathf.Clamp(x, 0, mCountX - 1);
        int sy = Mathf.Clamp(y, 0, mCountY - 1);
        var node = mNodes[sx, sy];
        // The MinValue/MaxValue pair is the sentinel for "no height limit". Any other value turns
        // on the range check.
        var hasHeightRestriction = (minHeight != float.MinValue || maxHeight != float.MaxValue);
        isPassable = node.isValid && (ignoreObstacles || node.blockers == 0) && (!reachable || node.isReachable);

        if (isPassable)
        {
            if (!hasHeightRestriction) return node;
            if (node.IsWithinHeightRange(minHeight, maxHeight, simpleHeightCheck)) return node;
        }

		PFNode closest = null;

        // Searches square rings up to 29 cells out. If nothing matches within that range, the
        // result is null.
        for (int w = 1; w < 30; ++w)
        {
            int x0 = sx - w;
            int y0 = sy - w;
            int x1 = sx + w + 1;
            int y1 = sy + w + 1;
            int sqr = int.MaxValue;

            for (int yw = y0; yw < y1; ++yw)
            {
                for (int xw = x0; xw < x1; ++xw)
                {
                    if (xw < 0 || yw < 0 || xw >= mCountX || yw >= mCountY) continue;
                    PFNode nw = mNodes[xw, yw];
					if (!nw.isValid) continue;
					if (!ignoreObstacles && nw.blockers != 0) continue;
					if (reachable && !nw.isReachable) continue;

					if (!hasHeightRestriction || nw.IsWithinHeightRange(minHeight, maxHeight, simpleHeightCheck))
					{
						// Distance is measured from the unclamped cell, so for a point off the
						// grid the node nearest the real point is chosen.
						int dx = nw.x - x;
						int dy = nw.y - y;
						int dist = dx * dx + dy * dy;

						if (dist < sqr)
						{
							closest = nw;
							sqr = dist;
						}
					}
                }
            }
            // The first ring that holds any match wins. The squared distance only picks among
            // nodes in that ring.
            if (closest != null) break;
        }
        return closest;
    }

    void ThreadUpdate()
    {
        // The loop ends once mThread is replaced or cleared, as OnDisable does.
        while (mThread == Thread.CurrentThread)
        {
			// Waits while a rebuild is pending or no grid exists.
			if (mQueriesWaiting && !mGenerate && mNodes != null && mNodes.Length > 0)
			{
				// Grab the first query to be resolved
				PFQuery query = null;

				lock (mWaiting)
				{
					query = mWaiting[0];
					mWaiting.RemoveAt(0);
					mQueriesWaiting = mWaiting.size > 0;
				}

				// Resolve this query on the worker thread
				try { ExecuteQuery(query); }
				catch (Exception ex) { Debug.LogError("Pathfinding.ThreadUpdate: " + ex.Message + "\n" + ex.StackTrace); }
			}

            // Give some processing time to other threads
            Thread.Sleep(1);
        }
    }

    /// <summary>
    /// Find the shortest path from start to end.
    /// </summary>

    public void ExecuteQuery(PFQuery q)
    {
        // mOpen, mClosed, mStart, mEnd and the node scratch fields are shared, so generation and
        // every query run under the one lock.
        lock (mLock)
        {
            if (q == null) return;

            // Every onStart(true) for a non-null query is paired with exactly one onStart(false)
            // on each exit path.
            if (q.onStart != null) q.onStart(true);
            bool startPassable = false;
			bool endPassable = false;
			mStart = FindNodeInternal(q.start, q.minHeight, q.maxHeight, out startPassable, q.simpleHeightCheck, q.reachableCheck, q.ignoreObstacles);
			mEnd = FindNodeInternal(q.end, q.minHeight, q.maxHeight, out endPassable, q.simpleHeightCheck, q.reachableCheck, q.ignoreObstacles);
			
            // Wipe previous values
            mOpen.Clear();
            mClosed.Clear();
            q.Clear();

            // An empty result is still queued, so the callback fires in Update for a missing
            // endpoint or a start equal to the end.
            if (mStart == null || mEnd == null || mStart == mEnd)
            {
                if (q.onStart != null) q.onStart(false);

                lock (mFinished)
                {
                    mFinished.Add(q);
                    mQueriesReady = true;
                }
                return;
            }

            // Every node is reset for each query, so each query costs at least the full grid size.
            for (int x = 0; x < mCountX; ++x)
            for (int y = 0; y < mCountY; ++y)
                mNodes[x, y].Reset();

            mStart.estimate = GetOverestimate(mStart.x, mStart.y, mEnd.x, mEnd.y);
            mStart.total = mStart.cost + mStart.estimate;
            mStart.isActive = true;
			mStart.isOpen = true;
            mOpen.Add(mStart);

            for (;;)
            {
                if (mOpen.size == 0)
                {
                    // No path found
                    TraceIncompletePath(q);
                    break;
                }

                // Get the open node with the lowest F score
                PFNode node = mOpen.buffer[0];
                mOpen.RemoveAt(0);
                mClosed.Add(node);
				node.isOpen = false;

                // Stats
                int cx = node.x;
                int cy = node.y;
                int xMin = cx - 1;
                int yMin = cy - 1;
                int xMax = cx + 2;
                int yMax = cy + 2;

                for (int y = yMin; y < yMax; ++y)
                {
                    for (int x = xMin; x < xMax; ++x)
                    {
                        if (x == cx && y == cy) continue;
                        if (x < 0 || y < 0 || x >= mCountX || y >= mCountY) continue;

                        if (!diagonalMovement)
                        {
                            // With diagonals off, the four corners of the 3×3 block are skipped.
                            if (x == xMin && (y == yMin || y + 1 == yMax)) continue;
                            if (x + 1 == xMax && (y == yMin || y + 1 == yMax)) continue;
                        }

                        PFNode neighbor = mNodes[x, y];
                        if (!neighbor.isValid) continue;
						if (!q.ignoreObstacles && neighbor.blockers != 0) continue;

						if (!neighbor.IsWithinHeightRange(q.minHeight, q.maxHeight, q.simpleHeightCheck))
						{
							continue;
						}

						// These weights use the same units as the estimates.
						int weight = (x == cx || y == cy) ? 10 : 14;

						// The current node is already closed, so only its parent and cost change.
						// It is not re-sorted in mOpen.
						if (neighbor.isActive)
						{
							int through = neighbor.cost + weight;

							if (through < node.cost)
							{
								node.previous = neighbor;
								node.cost = through;
								node.total = node.cost + node.estimate;
							}
						}
						else
						{
							neighbor.previous = node;
							neighbor.cost = node.cost + weight;
							// Estimates are very precise, but are extremely slow.
							// Overestimates are fast, but cause unnecessarily weird paths.
							neighbor.estimate = GetOverestimate(neighbor.x, neighbor.y, mEnd.x, mEnd.y);
							neighbor.total = neighbor.cost + neighbor.estimate;
							neighbor.isActive = true;
							neighbor.isOpen = true;
							Insert(neighbor);
							// The goal is accepted as soon as it is first reached, not when it is
							// popped. canReachTarget is false whenever either endpoint had to be
							// moved to a nearby node.
							if (neighbor == mEnd) 
							{
								TracePath(q, mEnd, startPassable && endPassable);
								
								if (q.onStart != null) q.onStart(false);
								return;
							}
						}
                    }
                }
            }

            if (q.onStart != null) q.onStart(false);
        }
    }

    /// <summary>
    /// Insert the specified node.
    /// </summary>

    void Insert(PFNode near)
    {
        if (mOpen.size == 0)
        {
            mOpen.Add(near);
        }
        else
        {
            for (int i = 0; i < mOpen.size; ++i)
            {
                // Strict > puts a new node after others with an equal total, so ties are served in
                // insertion order. This keeps mOpen sorted ascending, and buffer[0] is the lowest
                // total.
                if (mOpen.buffer[i].total > near.total)
                {
                    mOpen.Insert(i, near);
                    return;
                }
            }
            mOpen.Add(near);
        }
    }

    /// <summary>
    /// Reconstruct the shortest path.
    /// </summary>

    void TracePath(PFQuery q, PFNode node, bool canReachTarget)
    {
        PFNode trace = node;
        q.Clear();
        q.canReachTarget = canReachTarget;

        // The walk runs from the given node back to the start through previous links. It stops
        // early if AddNode refuses a node.
        for (; trace != null; trace = trace.previous)
            if (!q.AddNode(trace)) break;

        lock (mFinished)
        {
            mFinished.Add(q);
            mQueriesReady = true;
        }
    }

    /// <summary>
    /// In the event that there is no path to the desired target, find the node that's closest.
    /// </summary>

    void TraceIncompletePath(PFQuery q)
    {
        int bestIndex = 0;
        // mClosed is never empty here, because the start node was closed before the open list ran
        // dry. Ties keep the earliest closed node.
        int bestDist = mEnd.SqrDistance(mClosed.buffer[0]);

        for (int i = 1; i < mClosed.size; ++i)
        {
            int sqd = mEnd.SqrDistance(mClosed.buffer[i]);
            if (sqd < bestDist)
            {
                bestIndex = i;
                bestDist = sqd;
            }
        }
        TracePath(q, mClosed[bestIndex], false);
    }

    /// <summary>
    /// Helper function for executing a query using grid-based coordinates.
    /// </summary>

    public PFQuery ExecuteQuery(int sx, int sy, int fx, int fy,
        PFQuery.OnStartCallback onStart = null,
        PFQuery.OnPathCallback callback = null,
        bool ignoreObstacles = false)
    {
        // Grid coordinates are passed as world x and z. They hit the same indices only when
        // spacing is 1, the half-size is zero and the cached position is at the origin.
        Vector3 start = new Vector3(sx, 0f, sy);
        Vector3 end = new Vector3(fx, 0f, fy);
		return NewQuery(true, start, end, float.MinValue, float.MaxValue, onStart, callback, ignoreObstacles);
    }

    /// <summary>
    /// Find the reachable path from 'start' to 'end', and execute the specified callback when finished.
	/// For a "You need to pick a new target" type of logic, first find a valid point using FindClosestValidNode,
	/// use that for the 'end' point, then use ExecuteQuery to find a path between the two.
    /// </summary>

    public PFQuery ExecuteQuery(Vector3 from, Vector3 to, float minHeight = float.MinValue, float maxHeight = float.MaxValue,
        PFQuery.OnStartCallback onStart = null,
        PFQuery.OnPathCallback callback = null,
        bool ignoreObstacles = false)
    {
		return NewQuery(true, from, to, minHeight, maxHeight, onStart, callback, ignoreObstacles);
	}

	/// <summary>
	/// Find the reachable path from 'start' to 'end', and execute the specified callback when finished.
	/// For a "You need to pick a new target" type of logic, first find a valid point using FindClosestValidNode,
	/// use that for the 'end' point, then use ExecuteQuery to find a path between the two.
	/// </summary>

	public PFQuery CreateQuery(Vector3 start, Vector3 end, float minHeight = float.MinValue, float maxHeight = float.MaxValue,
		PFQuery.OnStartCallback onStart = null,
		PFQuery.OnPathCallback callback = null,
		bool ignoreObstacles = false)
	{
		// A callback is required, because results are only delivered through it.
		if (callback == null)
		{
			Debug.LogError("You must specify a callback to execute on finish", this);
			return null;
		}
		return NewQuery(true, start, end, minHeight, maxHeight, onStart, callback, ignoreObstacles);
	}

	/// <summary>
	/// Convenience function that executes a query.
	/// </summary>

	PFQuery NewQuery(bool instant, Vector3 start, Vector3 end, float minHeight, float maxHeight,
		PFQuery.OnStartCallback onStart, PFQuery.OnPathCallback callback, bool ignoreObstacles)
	{
		if (!enabled)
		{
			Debug.LogError("Pathfinding query will fail -- Pathfinding is currently disabled.", this);
			return null;
		}

		PFQuery q = null;

		// The pool is reused last-in, first-out.
		if (mUnused.size > 0)
		{
			q = mUnused[mUnused.size - 1];
			q.Clear();
			mUnused.RemoveAt(mUnused.size - 1);
		}
		else
		{
			q = new PFQuery(mHalfSize, spacing, cachedPosition);
		}

		q.start = start;
        q.end = end;
        q.minHeight = minHeight;
        q.maxHeight = maxHeight;
        q.onStart = onStart;
        q.callback = callback;
		q.ignoreObstacles = ignoreObstacles;
        // Queries built here always use the full height check.
        q.simpleHeightCheck = false;

		if (instant)
		{
			// The path is computed synchronously, but the callback still runs later from Update.
			if (mGenerate) GenerateGrid();
			ExecuteQuery(q);
		}
		else
		{
			lock (mWaiting)
			{
				mWaiting.Add(q);
				mQueriesWaiting = true;
			}

			if (mThread == null)
			{
				mThread = new Thread(ThreadUpdate);
				mThread.Start();
			}
		}

		return q;
	}

    /// <summary>
    /// Recycle a query. The query should no longer be used afterwards.
    /// </summary>

    public void RecycleQuery(PFQuery query) { query.Clear(); mUnused.Add(query); }

    /// <summary>
    /// Thread-safe version of RecycleQuery. Should be used from within OnPathResult if you want to do calculations on separate thread.
    /// </summary>

    public void RecycleQueryThreadSafe(PFQuery query) { lock (mLock) { query.Clear(); mUnused.Add(query); } }

    /// <summary>
    /// Check to see if we need to perform additional work.
    /// </summary>

    void Update()
    {
        if (mGenerate)
        {
            // Without an active terrain, Update does not rebuild. The accessors still rebuild on
            // demand.
            if (Terrain.activeTerrain == null) return;
            GenerateGrid();
        }

        if (mQueriesReady)
        {
            lock (mFinished)
            {
                while (mFinished.size > 0)
                {
                    // Callbacks run on the main thread, newest first, while mFinished is locked.
                    int index = mFinished.size - 1;
                    PFQuery q = mFinished.buffer[index];
                    mFinished.RemoveAt(index);
                    if (q.callback != null) q.callback(q);
                }
            }
        }
    }

    /// <summary>
    /// The lock is static, so generation and queries on every Pathfinding instance are serialized
    /// together.
    /// </summary>
    static public System.Object mLock = 0;
}
