/*
 * Drives the loaded test scene through keys, debugger calls and direct calls on rooms, spawn
 * points and groups, then runs frames until a condition on seats, paths or the actor pool holds
 * within a limit of scene seconds. Each test loads the scene afresh with TestScene.Load before
 * touching it. Students are booked a seat, given a path from spawn to seat and sent on, as the
 * Send helper does. The tests then check who sits, who walks and who is back in ActorPool.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

public class CrowdTests
{
    [Fact]
    public void FillingAllRoomsSeatsEveryStudentAndEmptyingSendsThemBackToThePool()
    {
        TestScene.Load();
        TestScene.Keys("x", "w");

        Room[] rooms = Scene.FirstFloorRooms.Concat(Scene.SecondFloorRooms).Select(TestScene.Room).ToArray();
        // Waits up to 120 scene seconds for every room on both floors to have no free seat and as
        // many students sitting as it counts, so that none is still walking.
        Assert.True(TestScene.RunUntil(() => rooms.All(r => r.freeSeats.Count == 0 && r.getSeatsWhereStudentsAreSitting().Count == r.actorsInRoom()), 120));
        Assert.Equal(150, TestScene.Room("1037").actorsInRoom());

        TestScene.Keys("x", "e");
        // After "x e" every room must count nobody, and every Actor still found must be an
        // educator clone.
        Assert.True(TestScene.RunUntil(() => rooms.All(r => r.actorsInRoom() == 0) && Object.FindObjectsOfType<Actor>().All(a => a.name == "Educator(Clone)"), 120));
    }

    [Fact]
    public void PathsPassTheDoorsAndTheStairsAndASeatedStudentLeavesThroughHisRoom()
    {
        TestScene.Load();
        Room room = TestScene.Room("2029");
        Spawnpoint spawn = Find<Spawnpoint>("Spawnpoint North");
        Seat seat = room.setSeatForActor(spawn.spawnActor());
        StairWaypoint stairs = RoomManager.instance.getStairWaypointBetweenAB(spawn, seat);
        // getPathToB must give exactly this order: the spawn, its door, the stairs chosen for this
        // pair, the room's door waypoint, the room waypoint and the seat.
        Assert.Equal(new Destination[] { spawn, spawn.door, stairs, room.doorWayPoint, room.roomWayPoint, seat }, spawn.getPathToB(seat).path);

        Despawn exit = Find<Despawn>("Remove 1 East");
        // Leaving reverses the room part: the seat, the room waypoint and the door waypoint, then
        // the stairs toward the east exit and the exit itself.
        Assert.Equal(new Destination[] { seat, room.roomWayPoint, room.doorWayPoint, RoomManager.instance.getStairWaypointBetweenAB(seat, exit), exit }, seat.getPathToB(exit).path);
    }

    [Fact]
    public void BookedSeatsAreTakenUntilTheirStudentsAreSentOutWalkingOrSitting()
    {
        TestScene.Load();
        Room room = TestScene.Room("1004");
        Spawnpoint spawn = Find<Spawnpoint>("Spawnpoint South");
        Actor sitting = Send(spawn, room);
        Seat seat = room.getAllSeatsWhereActorsAreMoving().Single();
        // One booking in this room of 24 seats leaves 23 free and already counts the walking
        // student as in the room.
        Assert.True(seat.actor == sitting && room.freeSeats.Count == 23 && room.actorsInRoom() == 1);
        Assert.True(TestScene.RunUntil(() => !seat.isActorMovingTowards, 30));
        // Once the student is no longer moving towards the seat, it stands exactly at the seat's
        // position.
        Assert.Equal(seat.transform.position, sitting.transform.position);

        Actor walking = Send(spawn, room);
        TestScene.Run(1);
        // One student sits and one still walks when the room is emptied, and both must go, leaving
        // all 24 seats free and no one counted.
        room.removeStudentsFromRoom(-2, RoomManager.instance.getRandomOutsideDespawn());
        Assert.Equal((24, 0), (room.freeSeats.Count, room.actorsInRoom()));
        // Freeing a seat that is already free must not list it twice.
        room.setSeatFree(seat);
        Assert.Equal(24, room.freeSeats.Count);
        Assert.True(TestScene.RunUntil(() => !sitting.gameObject.activeSelf && !walking.gameObject.activeSelf, 60));
        // Both students end inactive and back in ActorPool.actors.
        Assert.Equal(2, ActorPool.instance.actors.Count(a => a == sitting || a == walking));

        // A full room books no seat and counts no one more
        for (int i = 0; i <= 24; i++)
        {
            // Bookings with i from 0 to 23 get a seat, and the 25th, with i at 24, gets null.
            Assert.Equal(i < 24, room.setSeatForActor(walking) != null);
        }
        // The same actor booked 24 times still counts as 24 in the room, all of them moving to
        // their seats.
        Assert.Equal((24, 24), (room.actorsInRoom(), room.numberOfActorsMovingToTheirSeats()));
    }

    [Fact]
    public void AGroupSplitsInsideTheRoomWhereEveryMemberSitsAndDissolvingFreesTheMembers()
    {
        TestScene.Load();
        Room room = TestScene.Room("1006");
        Find<Spawnpoint>("Spawnpoint North").spawnActorGroup(3, room);
        ActorGroup group = Object.FindObjectsOfType<ActorGroup>().Single();
        Assert.Equal(3, group.actors.Count);
        Assert.True(TestScene.RunUntil(() => room.getSeatsWhereStudentsAreSitting().Count == 3, 40));
        // The group object stops within 2 units of the room waypoint, where it splits, and it is
        // back in the pool's group list afterwards.
        Assert.True(Vector3.Distance(group.transform.position, room.roomWayPoint.transform.position) < 2);
        Assert.Contains(group, ActorPool.instance.groups);

        group = ActorPool.instance.instantiateGroup(Vector3.zero, Quaternion.identity);
        group.addActor(ActorPool.instance.instantiateActor(Vector3.zero, Quaternion.identity));
        group.addActor(ActorPool.instance.instantiateActor(Vector3.zero, Quaternion.identity));
        // dissolve hands back its members with their navigation agents on and parented under the
        // pool's actor parent, and the group returns to ActorPool.groups.
        List<Actor> members = group.dissolve();
        Assert.All(members, a => Assert.True(a.navMeshAgent.enabled && a.transform.parent == ActorPool.instance.actorParent));
        Assert.Equal(2, members.Count);
        Assert.Contains(group, ActorPool.instance.groups);

        // Two members bound for different points: the one left alone heads on once
        Spawnpoint spawn = Find<Spawnpoint>("Spawnpoint North");
        Arrivals point = new GameObject("Point").AddComponent<Arrivals>();
        // The point lies 6 units along minus z from the spawn, on its floor, so staying's path is
        // the spawn and then the point, while leaving heads for a seat in 1006.
        point.transform.position = spawn.transform.position + new Vector3(0, 0, -6);
        point.floor = spawn.floor;
        Actor staying = spawn.spawnActor(), leaving = spawn.spawnActor();
        staying.setPath(new ActorPath(spawn));
        staying.getPath().addWaypointToPath(point);
        leaving.setPath(spawn.getPathToB(room.setSeatForActor(leaving)));
        group = ActorPool.instance.instantiateGroup(spawn.transform.position, Quaternion.identity);
        group.addActor(staying);
        group.addActor(leaving);
        group.goToNextDestination();
        // The members' next destinations differ, so the group is back in the pool right after
        // goToNextDestination.
        Assert.Contains(group, ActorPool.instance.groups);
        Assert.True(TestScene.RunUntil(() => point.arrivals > 0, 30));
        TestScene.Run(2);
        // Two more seconds after the first arrival still show one, so staying reaches the point
        // once and leaving never does.
        Assert.Equal(1, point.arrivals);
    }

    // A point that counts the actors that reach it
    class Arrivals : Destination
    {
        /// <summary>
        /// Raised by each onReached call and read by the test.
        /// </summary>
        public int arrivals;

        public override void onReached(Actor actor)
        {
            arrivals++;
        }
    }

    [Fact]
    public void LoweringARoomMovesItsSurplusToARoomInNeedAndTheRestBackToThePool()
    {
        TestScene.Load();
        Room from = TestScene.Room("1004"), to = TestScene.Room("1006");
        SpawnBasedOnData spawner = Object.FindObjectOfType<SpawnBasedOnData>();
        spawner.SetCumulocityData("1004", 10);
        // All ten students asked for in 1004 must be seated within 60 scene seconds.
        Assert.True(TestScene.RunUntil(() => Sitting(from).Count == 10, 60));
        List<Actor> before = Sitting(from);

        Debugger debugger = Object.FindObjectOfType<Debugger>();
        debugger.roomName = "1004";
        debugger.amountToSetForRoom = 2;
        // The debugger lowers 1004 from 10 to 2, which leaves 8 students surplus.
        debugger.setActorsInRoom();
        spawner.SetCumulocityData("1006", 5);
        // Of those 8, five fill 1006 and the other three must be back in ActorPool.actors.
        Assert.True(TestScene.RunUntil(() => Sitting(to).Count == 5 && Sitting(from).Count == 2 && before.Count(a => ActorPool.instance.actors.Contains(a)) == 3, 60));
        // Subset(superset, actual) checks that everyone sitting in 1006 is one of the ten first
        // seated in 1004.
        Assert.Subset(before.ToHashSet(), Sitting(to).ToHashSet());
        Assert.Equal((2, 5), (from.actorsInRoom(), to.actorsInRoom()));

        // "x r": the scenario's first step sets the counts
        TestScene.Load();
        TestScene.Keys("x", "r");
        Dictionary<string, int> counts = new Dictionary<string, int> { { "1037", 150 }, { "1004", 20 }, { "2030", 20 }, { "1006", 25 } };
        // Every listed room must show exactly its count of seated students at the same moment.
        Assert.True(TestScene.RunUntil(() => counts.All(c => Sitting(TestScene.Room(c.Key)).Count == c.Value), 59));
    }

    [Fact]
    public void TheDebuggersPathTogglesAndPublicMethodsRunWithoutAnException()
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        // Console output is captured so that the final assert can scan all that these calls write,
        // and the finally puts the old writer back even if a call throws.
        Console.SetOut(log);
        try
        {
            TestScene.Load();
            Debugger debugger = Object.FindObjectOfType<Debugger>();
            debugger.fillAllRooms();
            TestScene.Run(20);
            // Every path toggle is switched on before drawWaypoints, so each drawing branch runs
            // and is then undone.
            debugger.fromSpawn = debugger.fromFirstFloorRooms = debugger.fromSecondFloorRooms = debugger.fromStairWaypoints = true;
            debugger.withinFistFloorRooms = debugger.withinSecondFloorRooms = true;
            debugger.drawWaypoints();
            debugger.unDrawWaypoints();
            debugger.setActorsInRoom();
            debugger.warpAgentsToTheirNextDestination();
            debugger.sendActorsToDespawns();
            debugger.emptyAllRooms();
            debugger.timeBetweenCalls = 5;
            debugger.startASmallScenario();
            TestScene.Run(30);
        }
        finally
        {
            Console.SetOut(console);
        }
        // The test fails on any written line that contains the word Exception, as well as on an
        // exception thrown out of the calls.
        Assert.DoesNotContain("Exception", log.ToString());
    }

    static T Find<T>(string name)
    {
        return GameObject.Find(name).GetComponent<T>();
    }

    static List<Actor> Sitting(Room room)
    {
        // Maps each seat where a student sits to that student.
        return room.getSeatsWhereStudentsAreSitting().Select(s => s.actor).ToList();
    }

    // A student from the spawn point to a seat booked in room, as SpawnBasedOnData sends one
    static Actor Send(Spawnpoint spawn, Room room)
    {
        Actor a = spawn.spawnActor();
        // The seat is booked before the path is built, and the path then runs from the spawn to
        // that seat.
        a.setPath(spawn.getPathToB(room.setSeatForActor(a)));
        a.goToNextDestination();
        return a;
    }
}
