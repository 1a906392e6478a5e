/*
 * Stores a directed adjacency list over node IDs 0 to nodeCount-1; AddNeighbor records only a to b
 * and keeps duplicates, and GetNeighbors returns a copy.
 */
using System.Collections.Generic;

class MapGraph
{
    List<int>[] nodes;

    public MapGraph(int nodeCount)
    {
        nodes = new List<int>[nodeCount];
        for (int i = 0; i < nodeCount; ++i)
            nodes[i] = new List<int>();
    }

    public void AddNeighbor(int aID, int bID)
    {
        nodes[aID].Add(bID);
    }

    public void AddNeighbor(int mapID, int[] neighborIDs)
    {
        foreach (var id in neighborIDs)
            nodes[mapID].Add(id);
    }

    public int[] GetNeighbors(int id)
    {
        return nodes[id].ToArray();
    }
    
    public int Length
    {
        get { return nodes.Length; }
    }
}
