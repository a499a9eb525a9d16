using UnityEngine;

/// <summary>
/// A struct represents the progress of a player on the main map.
/// It has two member: mapID(map index) and nodeID(level node index)
/// The progress of the user can be calculated as : mapID * BASE + nodeID
/// </summary>
public struct MapLocation
{
	public int mapID;
	public int nodeID;

    /// <summary>
    /// Node indexes must stay below BASE, or they carry into the map id. For example, map 1 node
    /// 1000 encodes as 2000, which reads back as map 2 node 0.
    /// </summary>
    private static int BASE = 1000;

    /// <summary>
    /// Sets the progress.
    /// </summary>
    /// <param name="progress">Progress.</param>
    public void SetProgress(int progress)
    {
        // This is the inverse of GetProgress: 2005 gives map 2, node 5. A negative progress gives
        // a zero or negative map and node.
        mapID = progress / BASE;
        nodeID = progress % BASE;
    }

    public MapLocation(int mapID, int nodeID) {
        this.mapID = mapID;
        this.nodeID = nodeID;
    }

    

    /// <summary>
    /// Gets the progress.
    /// </summary>
    /// <returns>The progress.</returns>
    public int GetProgress()
    {
        return GetProgress(mapID,nodeID);
    }

    /// <summary>
    /// Gets the level I.
    /// </summary>
    /// <returns>The level I.</returns>
    public string GetLevelID()
    {
        return GetLevelID(mapID,nodeID);
    }

    /// <summary>
    /// Sets the location.
    /// </summary>
    /// <param name="newMapID">New map I.</param>
    /// <param name="newNodeID">New node I.</param>
    public void SetLocation(int newMapID, int newNodeID)
    {
        mapID = newMapID;
        nodeID = newNodeID;
    }

    /// <summary>
    /// Gets the progress.
    /// </summary>
    /// <returns>The progress.</returns>
    /// <param name="mid">Mid.</param>
    /// <param name="nid">Nid.</param>
    public static int GetProgress(int mid,int nid)
    {
        return mid * BASE + nid;
    }

    /// <summary>
    /// Gets the level I.
    /// </summary>
    /// <returns>The level I.</returns>
    /// <param name="mid">Mid.</param>
    /// <param name="nid">Nid.</param>
    public static string GetLevelID(int mid,int nid)
    {
        // The level id is the progress as decimal text. Map 0 node 7 gives "7", and map 3 node 12
        // gives "3012".
        return GetProgress(mid,nid).ToString();
    }
}
