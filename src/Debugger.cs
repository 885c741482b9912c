/*
 * Debug shortcuts and inspector toggles for the simulation. While x is held, r starts a repeating
 * three-step room scenario, w fills every room to its free seat count and e empties every room.
 * Every change to room occupancy goes through SpawnBasedOnData.SetActorsInRoom, called with a
 * target count and a room name. The from/within flags redraw navmesh paths every frame from
 * RoomManager's spawn points, room waypoints and stair waypoints. Start must run before any of
 * this, because it caches RoomManager.instance and the SpawnBasedOnData component.
 */
using System;
using UnityEngine;

public class Debugger : MonoBehaviour
{
    private RoomManager rm;
    private SpawnBasedOnData sb;
    /// <summary>
    /// Inspector toggles read in every Update, so the chosen paths are redrawn each frame for as
    /// long as the flag stays set.
    /// </summary>
    public bool fromSpawn;
    public bool fromFirstFloorRooms;
    public bool fromSecondFloorRooms;
    public bool fromStairWaypoints;
    public bool areWaypointsDrawn;
    public bool withinFistFloorRooms;
    public bool withinSecondFloorRooms;
    /// <summary>
    /// Target room name and count used only by setActorsInRoom.
    /// </summary>
    public String roomName;
    public int amountToSetForRoom;
    /// <summary>
    /// Delay in seconds between the scenario steps; pressing x+r overwrites it with 60.
    /// </summary>
    public float timeBetweenCalls;
    /// <summary>
    /// When true, the last scenario step schedules the first one again, so the scenario repeats
    /// until this is cleared.
    /// </summary>
    public bool loopTestScenario;

    // Start is called before the first frame update
    void Start()
    {
        rm = RoomManager.instance;
        // Needs a scene object named exactly Passivescripts that carries a SpawnBasedOnData;
        // otherwise GetComponent is called on null and Start throws.
        sb = GameObject.Find("Passivescripts").GetComponent<SpawnBasedOnData>();

    }

    // Update is called once per frame
    void Update()
    {
        // Runs a small scenario.
        if (Input.GetKey("x")) // x is pressed at the same time as stuff.
        {
            if (Input.GetKeyDown("r"))
            {
                // Fixes the scenario timing: counts are set at t=0, changed at t=60, all eight
                // rooms are emptied at t=120, and the cycle restarts at t=180.
                timeBetweenCalls = 60;
                loopTestScenario = true;
                startASmallScenario();
            }
            if (Input.GetKeyDown("w"))
            {
                fillAllRooms();
            }
            if (Input.GetKeyDown("e"))
            {
                emptyAllRooms();
            }
        }

        if (fromSpawn)
        {
            drawNavmeshPathsFromSpawn();
        }
        if (fromFirstFloorRooms)
        {
            drawNavmeshPathsFromFirstFloorRooms();
        }
        if (fromSecondFloorRooms)
        {
            drawNavmeshPathsFromSecondFloorRooms();
        }
        if (fromStairWaypoints)
        {
            drawNavmeshPathsFromFloorChange();
        }
        if (withinFistFloorRooms)
        {
            drawNavmeshPathsWithingFirstFloorRooms();
        }
        if (withinSecondFloorRooms)
        {
            drawNavmeshPathsWithingSecondFloorRooms();
        }
    }

    public void drawNavmeshPathsFromSpawn()
    {
        for (int i = 0; i < rm.spawnPoints.Count; i++)
        {
            rm.spawnPoints[i].drawNavmeshPaths();
            rm.spawnPoints[i].door.drawNavmeshPaths();
        }
    }

    public void drawNavmeshPathsFromFirstFloorRooms()
    {
        foreach (Room r in rm.firstFloorRooms)
        {
            r.roomWayPoint.drawNavmeshPaths();
        }
    }

    public void drawNavmeshPathsFromSecondFloorRooms()
    {
		foreach (Room r in rm.secondFloorRooms)
		{
			r.roomWayPoint.drawNavmeshPaths();
		}
	}

    public void drawNavmeshPathsFromFloorChange()
    {
        foreach (Destination d in rm.stairWaypoints)
        {
            d.drawNavmeshPaths();
        }
    }

    public void drawNavmeshPathsWithingFirstFloorRooms()
    {
        foreach (Room r in rm.firstFloorRooms)
        {
            r.roomWayPoint.drawNavmeshPathsWithinRoom();
            if (r.doorWayPoint != null)
            {
                // First floor rooms draw a real navmesh path from the door waypoint to the room
                // waypoint, in red.
                UnityEngine.AI.NavMeshPath path = r.doorWayPoint.getPathTo(r.roomWayPoint);
                r.doorWayPoint.drawNavmeshPath(path,Color.red);
            }
        }
    }

    public void drawNavmeshPathsWithingSecondFloorRooms()
    {
        foreach (Room r in rm.secondFloorRooms)
        {
            r.roomWayPoint.drawNavmeshPathsWithinRoom();
            if (r.doorWayPoint != null)
            {
                // Second floor rooms get a straight red line from the room's transform to the door
                // waypoint, not a navmesh path. Debug.DrawLine with no duration shows for one
                // frame only, which is why it is redrawn every Update.
                Debug.DrawLine(r.transform.position, r.doorWayPoint.transform.position, Color.red);
            }
        }
    }

    public void drawWaypoints()
    {
        areWaypointsDrawn = true;
        // Shows or hides the spawn point meshes; this only toggles rendering and leaves the spawn
        // logic unchanged.
        for (int i = 0; i < rm.spawnPoints.Count; i++)
        {
            rm.spawnPoints[i].GetComponent<MeshRenderer>().enabled = true;
        }
    }

    public void unDrawWaypoints()
    {
        areWaypointsDrawn = false;
        for (int i = 0; i < rm.spawnPoints.Count; i++)
        {
            rm.spawnPoints[i].GetComponent<MeshRenderer>().enabled = false;
        }
    }

    public void sendActorsToDespawns()
    {
        foreach (Room r in rm.firstFloorRooms)
        {
            // The floor number selects which floor's remove room RoomManager picks at random as
            // the exit target.
            sendEveryoneInRoomToDespawn(r, 1);
        }
        foreach (Room r in rm.secondFloorRooms)
        {
            sendEveryoneInRoomToDespawn(r, 2);
        }
    }

    private void sendEveryoneInRoomToDespawn(Room room, int floor)
    {
        // Everyone currently in the room is sent to that single randomly chosen remove room.
        room.removeStudentsFromRoom(room.actorsInRoom(), rm.GetRandomRemoveRoomOnFloor(floor));
    }

    public void setActorsInRoom()
    {
        // Sets roomName to amountToSetForRoom actors through the same SetActorsInRoom call that
        // the scenario uses.
        sb.SetActorsInRoom(amountToSetForRoom, roomName);
    }

    public void warpAgentsToTheirNextDestination()
    {
        // Needs a scene object named Actors; only actors under it are affected.
        Actor[] actors = GameObject.Find("Actors").GetComponentsInChildren<Actor>();
        foreach (Actor a in actors)
        {
            // Disabled actors are skipped, so inactive pooled actors keep their position.
            if (a.enabled)
            {
                // Teleports the agent onto the point it is currently heading to, then sends it on
                // to the following destination without walking the gap.
                a.navMeshAgent.Warp(a.getPath().movingTowards.getPos());
                a.goToNextDestination(false);
            }
        }  
    }

    public void startASmallScenario()
    {
        Debug.Log("small scenario started");
        // SetActorsInRoom sets absolute counts, not increments: room 1037 goes to 150 here and to
        // 100 in the next step.
        sb.SetActorsInRoom(150, "1037");
        sb.SetActorsInRoom(20, "1004");
        sb.SetActorsInRoom(20, "2030");
        sb.SetActorsInRoom(25, "1006");

        // Invoke takes the method name as a string, so renaming continueSmallScenarioA breaks the
        // chain silently instead of failing to compile.
        Invoke("continueSmallScenarioA", timeBetweenCalls);
    }

    private void continueSmallScenarioA()
    {
        Debug.Log("small scenario part 2 started");
        sb.SetActorsInRoom(100, "1037");
        sb.SetActorsInRoom(20, "2029");
        sb.SetActorsInRoom(20, "1024");
        sb.SetActorsInRoom(20, "1021");
        sb.SetActorsInRoom(20, "1019");

        Invoke("continueSmallScenarioB", timeBetweenCalls);
    }

    private void continueSmallScenarioB()
    {
        // Sets every room touched by the first two steps back to zero, so each cycle starts from
        // empty rooms.
        sb.SetActorsInRoom(0, "1037");
        sb.SetActorsInRoom(0, "2029");
        sb.SetActorsInRoom(0, "1024");
        sb.SetActorsInRoom(0, "1021");
        sb.SetActorsInRoom(0, "1019");
        sb.SetActorsInRoom(0, "1004");
        sb.SetActorsInRoom(0, "2030");
        sb.SetActorsInRoom(0, "1006");

        if (loopTestScenario)
        {
            Invoke("startASmallScenario", timeBetweenCalls);
        }
        else
        {
            Debug.Log("Last small scenario invoke has been called.");
        }
    }

    public void fillAllRooms()
    {
        foreach (Room r in rm.firstFloorRooms)
        {
            // Uses the free seat count at the moment of the call. For example, a room with 30 free
            // seats is set to 30 actors.
            sb.SetActorsInRoom(r.freeSeats.Count, r.name);
        }
        foreach (Room r in rm.secondFloorRooms)
        {
            sb.SetActorsInRoom(r.freeSeats.Count, r.name);
        }
    }
   
    public void emptyAllRooms()
    {
        foreach (Room r in rm.firstFloorRooms)
        {
            sb.SetActorsInRoom(0, r.name);
        }
        foreach (Room r in rm.secondFloorRooms)
        {
            sb.SetActorsInRoom(0, r.name);
        }
    }

}
