/*
 * Singleton that builds the building's rooms, stair waypoints and path pullers from container
 * objects, links waypoints to the places reachable from them, and hands out random despawn points
 * and educator routes. Awake adds a Room component to each child of the two floor containers and
 * collects the stairs and pullers. Start then caches outgoing paths, after the rooms already hold
 * their waypoints and seats. Other code reaches it through the static instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RoomManager : MonoBehaviour
{
    public List<GameObject> roomContainers;

    public List<Spawnpoint> spawnPoints;
    public List<Despawn> firstFloorDespawns;
    public List<Despawn> secondFloorDespawns;
    public DoorWaypoint northernEntranceWP;
    public List<Despawn> outsideDespawnsNorth;
    public DoorWaypoint southernEntranceWP;
    public List<Despawn> outsideDespawnsSouth;

    public List<PathInfluencer> firstFloorPullers;
    public List<PathInfluencer> secondFloorPullers;

    public GameObject stairWaypointContainer;
    public GameObject firstFloorPullerContainer;
    public GameObject secondFloorPullerContainer;

    public HashSet<Room> firstFloorRooms;
    public HashSet<Room> secondFloorRooms;
    public HashSet<StairWaypoint> stairWaypoints;

    public static RoomManager instance;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }

        initRoomsInContainer();
        initWaypoints();
        initPullers();
    }

    private void Start()
    {
        // Linking runs in Start, after the scene's Awake calls, so rooms and the other waypoint
        // objects are already set up.
        CacheAllPossiblePaths();
    }

    private void initRoomsInContainer()
    {
        firstFloorRooms = initFloorFromContainer(0);
        secondFloorRooms = initFloorFromContainer(1);
    }

    private HashSet<Room> initFloorFromContainer(int i)
    {
        HashSet<Room> rooms = new HashSet<Room>();
        // Each direct child of the container becomes a room; container index 0 is stored as floor
        // 1 and index 1 as floor 2 on the room waypoint.
        foreach (Transform t in roomContainers[i].transform)
        {
            // On an active object, AddComponent runs the Room's Awake immediately, so its
            // waypoints are already looked up by the null check below.
            Room r = t.gameObject.AddComponent<Room>();

            if (r.roomWayPoint == null)
            {
                r.createRoomWaypoint();
            }

            r.roomWayPoint.floor = i + 1;
            rooms.Add(r);
        }
        return rooms;
    }

    private void initWaypoints()
    {
        stairWaypoints = new HashSet<StairWaypoint>();
        foreach (StairWaypoint t in stairWaypointContainer.GetComponentsInChildren<StairWaypoint>())
        {
            stairWaypoints.Add(t);
        }
    }

    private void initPullers()
    {
        firstFloorPullers = new List<PathInfluencer>();
        secondFloorPullers = new List<PathInfluencer>();

        foreach (PathInfluencer t in firstFloorPullerContainer.GetComponentsInChildren<PathInfluencer>())
        {
            firstFloorPullers.Add(t);
        }

        foreach (PathInfluencer t in secondFloorPullerContainer.GetComponentsInChildren<PathInfluencer>())
        {
            secondFloorPullers.Add(t);
        }
    }

    /// <summary>
    /// Adds links in a fixed order: spawn doors, first-floor rooms, second-floor rooms, stairs, and
    /// finally the two entrances toward outside despawns. Rooms link to the rooms, despawns and
    /// seats on their floor and to every stair. Only spawn doors, first-floor rooms and stairs link
    /// to the two entrances.
    /// </summary>
    public void CacheAllPossiblePaths()
    {
        List<Room> firstFloorRoomList = firstFloorRooms.ToList();
        List<StairWaypoint> stairWaypointList = stairWaypoints.ToList();
        foreach (Spawnpoint spawnp in spawnPoints)
        {
            spawnp.addAsOutGoingPath(spawnp.door, true);
            // Several spawn points can share a door, and the pathsCached flag keeps that door's
            // links from being added more than once.
            if (!spawnp.door.pathsCached)
            {
                spawnp.door.addAsOutGoingPaths(firstFloorDespawns, true);
                spawnp.door.addAsOutGoingPaths(firstFloorRoomList, true);
                spawnp.door.addAsOutGoingPaths(stairWaypointList, true);
                spawnp.door.addAsOutGoingPath(northernEntranceWP, true);
                spawnp.door.addAsOutGoingPath(southernEntranceWP, true);

                spawnp.door.pathsCached = true;
            }
        }

        foreach (Room r in firstFloorRooms)
        {
            r.addAsOutGoingPaths(firstFloorDespawns);
            r.addAsOutGoingPaths(stairWaypointList);
            r.addSeatsAsOutGoingPaths();
            r.addWaypointsBetweenRoomAndDoor();

            r.getRoomEntrance().addAsOutGoingPath(southernEntranceWP, true);
            r.getRoomEntrance().addAsOutGoingPath(northernEntranceWP, true);

            foreach (Room other in firstFloorRooms)
            {
                r.addAsOutGoingPath(other);
            }
        }

        foreach (Room r in secondFloorRooms)
        {
            r.addAsOutGoingPaths(secondFloorDespawns);
            r.addAsOutGoingPaths(stairWaypointList);
            r.addSeatsAsOutGoingPaths();
            r.addWaypointsBetweenRoomAndDoor();

            foreach (Room other in secondFloorRooms)
            {
                r.addAsOutGoingPath(other);
            }
        }

        foreach (StairWaypoint sw in stairWaypoints)
        {
            sw.addAsOutGoingPaths(firstFloorDespawns, true);
            sw.addAsOutGoingPaths(secondFloorDespawns, true);

            sw.addAsOutGoingPath(southernEntranceWP, true);
            sw.addAsOutGoingPath(northernEntranceWP, true);

            foreach (Room a in firstFloorRooms)
            {
                sw.addAsOutGoingPath(a.getRoomEntrance(), true);
            }
            foreach (Room a in secondFloorRooms)
            {
                sw.addAsOutGoingPath(a.getRoomEntrance(), true);
            }
        }

        foreach (Despawn o in outsideDespawnsNorth)
        {
            northernEntranceWP.addAsOutGoingPath(o, true);
        }
        foreach (Despawn o in outsideDespawnsSouth)
        {
            southernEntranceWP.addAsOutGoingPath(o, true);
        }
    }

    public StairWaypoint getStairWaypointBetweenAB(Destination A, Destination B)
    {
        // Picks the stair with the smallest sum of straight-line distances to A and B; sums of 3+7
        // beat 6+6. It returns null when there are no stairs or every sum is at least the starting
        // limit.
        float minDist = 1000000;
        StairWaypoint s = null;
        foreach (StairWaypoint sw in stairWaypoints)
        {
            float dist = Vector3.Magnitude(sw.transform.position - A.transform.position)
            + Vector3.Magnitude(sw.transform.position - B.transform.position);
            if (minDist > dist)
            {
                minDist = dist;
                s = sw;
            }
        }
        return s;
    }

    public List<PathInfluencer> getPathPullersOnFloor(float floor)
    {
        // Any floor value other than 1 gets the second floor's pullers.
        if (floor == 1)
        {
            return firstFloorPullers;
        }
        else
        {
            return secondFloorPullers;
        }
    }

    public Despawn getRandomDespawn()
    {
        // The integer overload gives 0 to 99, so 3% of calls pick a first-floor despawn, 3% a
        // second-floor one, and 94% an outside one.
        float random = UnityEngine.Random.Range(0, 100);

        if (random < 3)
        {
            return GetRandomRemoveRoomOnFloor(1);
        }
        else if (random < 6)
        {
            return GetRandomRemoveRoomOnFloor(2);
        }
        else
        {
            return getRandomOutsideDespawn();
        }
    }

    public Despawn getRandomOutsideDespawn()
    {
        // Even split between south and north. The upper bound is excluded, so any entry can be
        // picked, and the chosen list must not be empty.
        if (UnityEngine.Random.Range(0, 100) < 50)
        {
            return outsideDespawnsSouth[UnityEngine.Random.Range(0, outsideDespawnsSouth.Count)];
        }
        else
        {
            return outsideDespawnsNorth[UnityEngine.Random.Range(0, outsideDespawnsNorth.Count)];
        }
    }

    public Despawn GetRandomRemoveRoomOnFloor(float n)
    {
        if (n == 1)
        {
            return firstFloorDespawns[UnityEngine.Random.Range(0, firstFloorDespawns.Count)];
        }
        else if (n == 2)
        {
            return secondFloorDespawns[UnityEngine.Random.Range(0, secondFloorDespawns.Count)];
        }

        // Any floor other than 1 or 2 gives null.
        return null;
    }

    /// <summary>
    /// Books B's room's educator seat for this actor and routes there when the room has one and
    /// isEducatorComing is false. Otherwise it routes from A to a random despawn.
    /// </summary>
    public ActorPath GiveEducatorPosition(Destination A, Destination B, Actor actor)
    {
        Room roomWithTeacher = B.GetComponentInParent<Room>();

        if (roomWithTeacher != null && roomWithTeacher.educatorSeat != null && !roomWithTeacher.isEducatorComing())
        {
            roomWithTeacher.educatorSeat.educator = actor;
            return A.getPathToB(roomWithTeacher.educatorSeat);
        }

        return A.getPathToB(getRandomDespawn());
    }

    public void WriteResult(float secDifference, string nameOfDestination)
    {
        // Each call appends one "seconds; destination" line to Data\time.txt under the data path,
        // opening and closing the file every time.
        string path = Application.dataPath + "\\Data\\time.txt";
        System.IO.StreamWriter writer = new System.IO.StreamWriter(path, true);
        writer.WriteLine(secDifference + "; " + nameOfDestination);
        writer.Close();
    }
}
