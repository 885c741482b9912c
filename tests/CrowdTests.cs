using System.Linq;
using UnityEngine;
using Xunit;

public class CrowdTests
{
    [Fact]
    public void FillingAllRoomsSeatsEveryStudentAndEmptyingSendsThemBackToThePool()
    {
        TestScene.Load();
        TestScene.Keys("x", "w");

        Room[] rooms = Scene.FirstFloorRooms.Concat(Scene.SecondFloorRooms).Select(TestScene.Room).ToArray();
        Assert.True(TestScene.RunUntil(() => rooms.All(r => r.freeSeats.Count == 0 && r.getSeatsWhereStudentsAreSitting().Count == r.actorsInRoom()), 120));
        Assert.Equal(150, TestScene.Room("1037").actorsInRoom());

        TestScene.Keys("x", "e");
        Assert.True(TestScene.RunUntil(() => rooms.All(r => r.actorsInRoom() == 0) && Object.FindObjectsOfType<Actor>().Length == 0, 120));
    }
}
