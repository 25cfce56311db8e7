/*
 * Stores a graph of waypoints, where each PathNode has a position, a start/end flag and outgoing
 * links given as indices into nodes. Awake numbers the nodes and sorts the flagged ones into
 * StartNodes and EndNodes. UnlinkAllFrom and UpdateIdx keep the links and numbers consistent when
 * a node leaves the list.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Contains position and connection data of a waypoints used by <see cref="Path"/>.
/// </summary>
[System.Serializable]
public class PathNode
{
    /// <summary>
    /// 1 marks a start node and 2 an end node; any other value is neither.
    /// </summary>
    public int startEndNode;
    public Vector3 position = Vector3.zero;
    public List<int> outNodeIds = new List<int>();

    /// <summary>
    /// Not serialized, so it is zero after loading until Awake or UpdateIdx sets it to the node's
    /// list index.
    /// </summary>
    [System.NonSerialized]
    public int idx;

}

/// <summary>
/// Holds a collection of points defining a path with a system to link them together.
/// </summary>
public class Path : MonoBehaviour
{
    public List<PathNode> nodes = new List<PathNode>();

    public List<PathNode> StartNodes { get; private set; }

    public List<PathNode> EndNodes { get; private set; }

    /// <summary>
    /// Caches the Id of all nodes.
    /// Caches the Start and End nodes list.
    /// </summary>
    public void Awake()
    {

        StartNodes = new List<PathNode>();
        EndNodes = new List<PathNode>();

        for (int i = 0; i < nodes.Count; i++)
        {
            PathNode node = nodes[i];
            node.idx = i;

            if (node.startEndNode == 1)
            {
                StartNodes.Add(node);
            }
            else if (node.startEndNode == 2)
            {
                EndNodes.Add(node);
            }
        }
    }

    /// <summary>
    /// Removes all links from the list of all nodes.
    /// Good for deleting a node from the editor.
    /// </summary>
    public void UnlinkAllFrom(int idx)
    {

        foreach (var n in nodes)
        {
            // Walks backwards so RemoveAt does not skip the next link. Example for idx 2: links
            // [1, 2, 3] become [1, 2], because 3 shifts down to 2 and the old 2 is removed. The
            // node itself is not taken out of nodes here.
            for (int i = n.outNodeIds.Count - 1; i >= 0; i--)
            {
                if (n.outNodeIds[i] == idx)
                {
                    n.outNodeIds.RemoveAt(i);
                }
                else if (n.outNodeIds[i] > idx)
                {
                    //dekrement the link
                    n.outNodeIds[i] = n.outNodeIds[i] - 1;
                }
            }
        }

        UpdateIdx();
    }

    /// <summary>
    ///	Will fix the Cached idx number for each node.
    /// Only required from the editor after a node has been removed.
    /// </summary>
    public void UpdateIdx()
    {
        for (int i = 0; i < nodes.Count; i++)
        {
            nodes[i].idx = i;
        }
    }
}
