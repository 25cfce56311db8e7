/*
 * Loads small town maps and checks route finding over VehicleManager nodes. It also checks that
 * spawned cars stay on shortest paths and leave only at route ends, and that the cars setting
 * turns the spawner off and on. The remaining tests check HeapPriorityQueue ordering and node
 * renumbering after an unlink.
 */
using System.Collections.Generic;
using System.Linq;
using Priority_Queue;
using UnityEngine;
using Xunit;

public class VehicleTests
{
    [Fact]
    public void VehiclesDriveShortestRoutesAndLeaveAtTheirEnd()
    {
        MapTests.OpenTown("sam");
        var vm = Game.Get<VehicleManager>("Map/vehicleManager");
        // The route from node 0 to node 2 must pass through node 1. There is no path from 5 to 4,
        // so FindRoute gives null.
        Assert.Equal(new[] { 0, 1, 2 }, Vehicle.FindRoute(vm, vm.nodes[0], vm.nodes[2]).Select(n => n.idx));
        Assert.Null(Vehicle.FindRoute(vm, vm.nodes[5], vm.nodes[4]));

        // last holds each car's position from the previous frame, so a car missing from this frame
        // can be checked where it was last seen.
        var last = new Dictionary<Vehicle, Vector3>();
        int left = 0, most = 0;
        for (int frame = 0; frame < 3000; frame++)
        {
            Engine.Frame();
            Vehicle[] cars = vm.GetComponentsInChildren<Vehicle>();
            most = System.Math.Max(most, cars.Length);
            Assert.InRange(cars.Length, 0, 4);
            // ToList takes a snapshot of the vanished cars first, because removing from the
            // dictionary while Except still enumerates its Keys would throw.
            foreach (Vehicle gone in last.Keys.Except(cars).ToList())
            {
                // A car may only vanish at node 2 or node 4.
                Assert.Contains(last[gone], new[] { vm.nodes[2].position, vm.nodes[4].position });
                last.Remove(gone);
                left++;
            }
            foreach (Vehicle car in cars)
            {
                Vector3 p = car.transform.position;
                // && binds before ||, so a car must be on the line z near 0 for x from 0 to 20, or
                // in the band x from 10 to 20 with z up to 10. The 0.001 slack absorbs float
                // error.
                Assert.True(p.x > -0.001 && p.x < 20.001 && (p.z < 0.001 || p.x > 9.999 && p.z < 10.001), "off the shortest routes at " + p);
                last[car] = p;
            }
        }
        // Four cars at once must be reached, and more than four must leave over the 3000 frames,
        // so spawning has to go on after departures.
        Assert.Equal(4, most);
        Assert.True(left > 4);
    }

    [Fact]
    public void CarsSettingSwitchesTheSpawner()
    {
        MapTests.OpenTown("tia");
        Game.Do("wait 5");
        // Turning cars off and closing settings must hide the manager and remove every Vehicle.
        // Turning them back on and waiting must let new ones appear.
        Game.Do("call GameGUI ShowSettings", "click GameGUI/Settings/carsToggle", "call GameGUI HideActive");
        Assert.False(Game.Shown("Map/vehicleManager"));
        Assert.Empty(Object.FindObjectsOfType<Vehicle>());
        Game.Do("call GameGUI ShowSettings", "click GameGUI/Settings/carsToggle", "call GameGUI HideActive", "wait 5");
        Assert.True(Game.Shown("Map/vehicleManager"));
        Assert.NotEmpty(Object.FindObjectsOfType<Vehicle>());
    }

    [Fact]
    public void QueueKeepsPriorityOrderAndFirstInFirstOut()
    {
        // Six nodes go into a queue of capacity 8, with priorities 5, 1, 3, 1, 4 and 2.
        var q = new HeapPriorityQueue<PQNode>(8);
        PQNode[] n = Enumerable.Range(0, 6).Select(i => new PQNode { idx = i }).ToArray();
        double[] priorities = { 5, 1, 3, 1, 4, 2 };
        for (int i = 0; i < n.Length; i++)
            q.Enqueue(n[i], priorities[i]);
        Assert.Equal(8, q.MaxSize);
        Assert.Equal(6, q.Count);
        // n[1] and n[3] tie at priority 1, and n[1] went in first, so it must be First.
        // Enumeration is not in priority order, hence the sort.
        Assert.Same(n[1], q.First);
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, q.Select(x => x.idx).OrderBy(i => i));

        // After the updates and the removal, the priorities are n0 0, n1 1, n5 2, n4 4 and n3 6,
        // which gives the dequeue order 0, 1, 5, 4, 3.
        q.UpdatePriority(n[0], 0);
        q.UpdatePriority(n[3], 6);
        q.Remove(n[2]);
        Assert.False(q.Contains(n[2]));
        Assert.True(q.Contains(n[4]));
        Assert.Equal(new[] { 0, 1, 5, 4, 3 }, Enumerable.Range(0, 5).Select(i => q.Dequeue().idx));
        Assert.Equal(0, q.Count);

        q.Enqueue(n[2], 7);
        // Clear must empty the queue and also forget membership.
        q.Clear();
        Assert.Equal(0, q.Count);
        Assert.False(q.Contains(n[2]));
    }

    [Fact]
    public void UnlinkingANodeRenumbersTheLinks()
    {
        MapTests.OpenTown("uma");
        var vm = Game.Get<VehicleManager>("Map/vehicleManager");
        // Removing node 3 from the list leaves the later idx values stale. UnlinkAllFrom(3) must
        // renumber them to 0..5 and leave outNodeIds matching the new numbering.
        vm.nodes.RemoveAt(3);
        vm.UnlinkAllFrom(3);
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, vm.nodes.Select(x => x.idx));
        Assert.Equal(new[] { 1, 5 }, vm.nodes[0].outNodeIds);
        Assert.Equal(new[] { 2 }, vm.nodes[1].outNodeIds);
        Assert.Equal(new[] { 2 }, vm.nodes[5].outNodeIds);
        // The route from node 0 to node 2 must still be found on the renumbered graph.
        Assert.Equal(new[] { 0, 1, 2 }, Vehicle.FindRoute(vm, vm.nodes[0], vm.nodes[2]).Select(x => x.idx));
    }
}
