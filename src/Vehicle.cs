/*
 * A vehicle on a VehicleManager's path. Go picks a random start and end node and finds the
 * shortest route between them along the nodes' links (Dijkstra over HeapPriorityQueue); the
 * vehicle then drives it, one DoUpdate a fixed step, and leaves at its end. Without a route it
 * reports FailedMake and is destroyed.
 */
using System.Collections.Generic;
using Priority_Queue;
using UnityEngine;

public class Vehicle : MonoBehaviour
{
    public float speed = 8;

    VehicleManager manager;
    List<PathNode> route;
    /// <summary>
    /// Index in route of the node being driven towards. route[0] is the start, where Go places the
    /// vehicle, so driving begins at 1.
    /// </summary>
    int next;

    public void Go(VehicleManager vm)
    {
        manager = vm;
        PathNode start = vm.StartNodes[Random.Range(0, vm.StartNodes.Count)];
        PathNode end = vm.EndNodes[Random.Range(0, vm.EndNodes.Count)];
        route = FindRoute(vm, start, end);
        if (route == null)
        {
            vm.FailedMake();
            Destroy(gameObject);
            return;
        }
        transform.position = start.position;
        next = 1;
        vm.Add(this);
    }

    public void DoUpdate()
    {
        // Past the last node the vehicle leaves. A route of a single node, when start and end
        // coincide, ends at the first call.
        if (next >= route.Count)
        {
            manager.Remove(this);
            Destroy(gameObject);
            return;
        }
        Vector3 target = route[next].position;
        // Moves at most speed times the fixed step per call, e.g. 8 × 0.02 = 0.16 units with a
        // step of 0.02. MoveTowards lands exactly on the target rather than overshooting it.
        transform.position = Vector3.MoveTowards(transform.position, target, speed * Time.fixedDeltaTime);
        if (Vector3.Distance(transform.position, target) < 0.001f)
        {
            next++;
        }
    }

    public static List<PathNode> FindRoute(Path path, PathNode start, PathNode end)
    {
        // Dijkstra with straight-line edge lengths. It relies on each node's idx equalling its
        // position in path.nodes, since the arrays are indexed by both.
        int count = path.nodes.Count;
        HeapPriorityQueue<PQNode> queue = new HeapPriorityQueue<PQNode>(count);
        PQNode[] pq = new PQNode[count];
        double[] dist = new double[count];
        int[] prev = new int[count];
        for (int i = 0; i < count; i++)
        {
            pq[i] = new PQNode { idx = i };
            dist[i] = double.PositiveInfinity;
            prev[i] = -1;
        }
        dist[start.idx] = 0;
        queue.Enqueue(pq[start.idx], 0);
        while (queue.Count > 0)
        {
            PQNode u = queue.Dequeue();
            // With non-negative lengths the end's distance is final once it is dequeued, so the
            // search can stop there.
            if (u.idx == end.idx)
                break;
            foreach (int v in path.nodes[u.idx].outNodeIds)
            {
                double d = dist[u.idx] + Vector3.Distance(path.nodes[u.idx].position, path.nodes[v].position);
                if (d < dist[v])
                {
                    dist[v] = d;
                    prev[v] = u.idx;
                    if (queue.Contains(pq[v]))
                        queue.UpdatePriority(pq[v], d);
                    else
                        queue.Enqueue(pq[v], d);
                }
            }
        }
        if (double.IsPositiveInfinity(dist[end.idx]))
            return null;
        List<PathNode> result = new List<PathNode>();
        // Follows prev back from end to the start, whose prev stays -1, inserting each node at the
        // front so the list runs from start to end.
        for (int i = end.idx; i >= 0; i = prev[i])
            result.Insert(0, path.nodes[i]);
        return result;
    }
}
