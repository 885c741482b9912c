/*
 * The scene, built in code as the editor's scene file would hold it: every script of src/ on its
 * object, with the names, tags and inspector fields the scripts look up. Rooms lie north of a
 * corridor (z -6) along x, 16 apart: the first floor at y 0, the second at y 4. Build only builds;
 * the caller loads the scene (EngineHost.LoadScene), so a test can change fields first.
 */
using System.Collections.Generic;
using Assets.Scripts;
using Assets.Scripts.Weather;
using Rennomex;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public static class Scene
{
    /// <summary>
    /// Order sets each room's place: Floor puts room r at x = r * 16, so "1004" stands at x 0 and
    /// "1037", sixth, at x 80.
    /// </summary>
    public static readonly string[] FirstFloorRooms = { "1004", "1006", "1019", "1021", "1024", "1037" };
    /// <summary>
    /// Built on the second floor at y 4, where "2030" lies at x 16.
    /// </summary>
    public static readonly string[] SecondFloorRooms = { "2029", "2030" };

    /// <summary>
    /// Clears the engine and builds the whole scene. Returns "Passivescripts", tagged "Event".
    /// </summary>
    public static GameObject Build()
    {
        // Runs first, so nothing from an earlier Build is left in the engine when the objects
        // below are made.
        EngineHost.Reset();
        // Statics of an earlier scene in this process
        RoomManager.instance = null;
        ActorPool.instance = null;
        // Empties the static ExecuteOnMainThread collection, which, like the two instances above,
        // outlives a scene.
        AsyncClient.ExecuteOnMainThread.Clear();

        Screen.width = 1920;
        Screen.height = 1080;
        // Declared before any Walker call, whose LayerMask.NameToLayer("Outside") needs the layer
        // to exist; 8 to 10 follow Unity's built-in layers 0 to 7.
        EngineHost.DeclareLayer("FirstFloor", 8);
        EngineHost.DeclareLayer("SecondFloor", 9);
        EngineHost.DeclareLayer("Outside", 10);

        // Cameras: DevideCam gives the second one the strip on the left
        GameObject mainCam = Make("Main Camera", null, new Vector3(40, 40, -50));
        // The tag lets Camera.main, and so CameraSwitchScreen.getActiveCamera, find this camera.
        mainCam.tag = "MainCamera";
        mainCam.AddComponent<Camera>();
        Camera second = Make("Second Camera", null, new Vector3(-20, 10, -20)).AddComponent<Camera>();
        mainCam.AddComponent<DevideCam>().m_SecondCamera = second;

        // Sun
        GameObject sunObj = Make("Sun", null, new Vector3(0, 50, 0));
        // Light, SunColor and Sun share one object, so when Sun turns this transform it aims this
        // light.
        Light light = sunObj.AddComponent<Light>();
        light.intensity = 1;
        SunColor sunColor = sunObj.AddComponent<SunColor>();
        sunColor.sun = light;
        sunColor.red = new Color(1f, 0.35f, 0.1f, 1f);
        sunColor.yellow = new Color(1f, 0.95f, 0.6f, 1f);
        Sun sun = sunObj.AddComponent<Sun>();
        // Overrides Sun's own defaults of 58.38 and 26.72.
        sun.latitude = 59.4f;
        sun.longitude = 24.7f;

        // Data client (config.cfg in the working folder)
        GameObject client = Make("Client", null, Vector3.zero);
        client.AddComponent<AsyncClient>();
        // Sun.Start finds its clock with FindObjectOfType<TimeManager>, and this is that
        // TimeManager.
        client.AddComponent<TimeManager>();
        client.AddComponent<WeatherManager>();

        // Weather
        GameObject weather = Make("Weather", null, new Vector3(40, 20, 0));
        WeatherLoad load = weather.AddComponent<WeatherLoad>();
        weather.AddComponent<WeatherDebugger>();
        weather.AddComponent<WeatherController>();
        // The weather uses the same Light as the sun above.
        load.sun = light;
        load.rainPart = Make("Rain", weather.transform, new Vector3(40, 20, 0)).AddComponent<ParticleSystem>();
        load.snowPart = Make("Snow", weather.transform, new Vector3(40, 20, 0)).AddComponent<ParticleSystem>();
        load.rate = 400;
        load.snowRate = 0.05f;
        load.WaterRate = 0.05f;
        load.defaultSmoothness = 1;
        GameObject icon = Make("Weather Icon", weather.transform, new Vector3(40, 20, 0));
        // The icon object holds WeatherImage, the Image it shows and ChangeIcon together.
        load.weatherImage = icon.AddComponent<WeatherImage>();
        load.weatherImage.img = icon.AddComponent<Image>();
        load.weatherImage.url = "http://127.0.0.1:8083/img/w/";
        icon.AddComponent<ChangeIcon>();
        load.degrees = Make("Degrees", weather.transform, new Vector3(40, 20, 0)).AddComponent<Text>();
        // Three surfaces at x 40, each with one material from each of the two weather shaders and
        // a WeatherMaterial.
        foreach (string name in new[] { "Ground", "Roof", "Walls" })
        {
            GameObject part = Make(name, null, new Vector3(40, 0, 0));
            part.AddComponent<MeshRenderer>().materials = new[]
            {
                new Material(Shader.Find("Weather/UltimateShader")),
                new Material(Shader.Find("Weather/RainyShader"))
            };
            part.AddComponent<WeatherMaterial>();
        }

        // Building doors, the ways in and out
        DoorWaypoint north = Door("Northern Entrance", null, new Vector3(-8, 0, -6), 1);
        DoorWaypoint south = Door("Southern Entrance", null, new Vector3(40, 0, -10), 1);
        // A single list instance, handed to both SpawnBasedOnData and RoomManager; each spawnpoint
        // walks its actors in through its own door.
        List<Spawnpoint> spawns = new List<Spawnpoint>
        {
            Spawn("Spawnpoint North", new Vector3(-14, 0, -6), north),
            Spawn("Spawnpoint South", new Vector3(40, 0, -16), south)
        };

        // Passive scripts
        GameObject passive = Make("Passivescripts", null, Vector3.zero);
        passive.tag = "Event";
        passive.AddComponent<SpawnBasedOnData>().spawns = spawns;
        Debugger debugger = passive.AddComponent<Debugger>();
        debugger.roomName = "1037";
        debugger.amountToSetForRoom = 12;
        debugger.timeBetweenCalls = 60;
        passive.AddComponent<CameraSwitchScreen>();
        passive.AddComponent<CumulocityListener>().url = "http://127.0.0.1:8081/cep/notifications";
        // The educator prefab is a plain Actor with an Animator but no bubble, since student is
        // false.
        passive.AddComponent<ScheduleChecking>().educator = Walker<Actor>("Educator", false);
        passive.AddComponent<LightDebugger>();
        passive.AddComponent<ProfilerDataLogger>();

        // Actors and their pool
        Make("Actors", null, Vector3.zero);
        ActorPool pool = Make("ActorPool", null, Vector3.zero).AddComponent<ActorPool>();
        pool.actorPrefab = Walker<Actor>("Student", true);
        pool.initialPoolSize = 50;
        // Walker adds an Animator only when T is exactly Actor, so this ActorGroup prefab has
        // none; its actor list starts empty.
        ActorGroup group = Walker<ActorGroup>("Group", false);
        group.actors = new List<Actor>();
        group.maxSize = 4;
        group.distFromCentre = 0.6f;
        group.maxAngleBetweenTwoActors = 90;
        group.lookAtDistFromCentre = 1;
        pool.groupPrefab = group;
        pool.initialGroupPoolSize = 10;

        // Rooms and the points paths run through
        RoomManager rm = Make("RoomManager", null, Vector3.zero).AddComponent<RoomManager>();
        // Floor puts the second container at y 4, so its rooms lie 4 above the first floor's.
        rm.roomContainers = new List<GameObject> { Floor("First Floor Rooms", FirstFloorRooms, 1), Floor("Second Floor Rooms", SecondFloorRooms, 2) };
        rm.spawnPoints = spawns;
        rm.northernEntranceWP = north;
        rm.southernEntranceWP = south;
        // Inside exits have no door. Outside exits are tied to the entrance they are left by: the
        // north pair to north, the south pair to south. Second-floor exits share x and z with the
        // first-floor ones, 4 higher.
        rm.firstFloorDespawns = new List<Despawn> { Exit("Remove 1 East", new Vector3(88, 0, -6), 1, null), Exit("Remove 1 West", new Vector3(24, 0, -8), 1, null) };
        rm.secondFloorDespawns = new List<Despawn> { Exit("Remove 2 East", new Vector3(88, 4, -6), 2, null), Exit("Remove 2 West", new Vector3(24, 4, -8), 2, null) };
        rm.outsideDespawnsNorth = new List<Despawn> { Exit("Outside North 1", new Vector3(-20, 0, -2), 1, north), Exit("Outside North 2", new Vector3(-20, 0, -10), 1, north) };
        rm.outsideDespawnsSouth = new List<Despawn> { Exit("Outside South 1", new Vector3(34, 0, -22), 1, south), Exit("Outside South 2", new Vector3(46, 0, -22), 1, south) };
        rm.stairWaypointContainer = Make("Stairs", null, Vector3.zero);
        // The one pair of stair points links floor 1 at z -10 to floor 2 at z -16;
        // StairWaypoint.onReached changes the actor's layer there.
        Point<StairWaypoint>("Stairs Bottom", rm.stairWaypointContainer.transform, new Vector3(-4, 0, -10), 1);
        Point<StairWaypoint>("Stairs Top", rm.stairWaypointContainer.transform, new Vector3(-4, 4, -16), 2);
        // One container per floor: two pullers on the first-floor corridor at x 24 and 56, one on
        // the second at x 8. Destination.getPos asks RoomManager for the pullers of its floor.
        rm.firstFloorPullerContainer = Make("First Floor Pullers", null, Vector3.zero);
        Puller(rm.firstFloorPullerContainer, new Vector3(24, 0, -6));
        Puller(rm.firstFloorPullerContainer, new Vector3(56, 0, -6));
        rm.secondFloorPullerContainer = Make("Second Floor Pullers", null, Vector3.zero);
        Puller(rm.secondFloorPullerContainer, new Vector3(8, 4, -6));

        // Timetable board and its download
        GameObject board = Make("Timetable Board", null, new Vector3(40, 2, -8));
        LoadTimetable timetable = board.AddComponent<LoadTimetable>();
        // Three Text children, all at the board's own position.
        timetable.ruums = Make("Board Rooms", board.transform, board.transform.position).AddComponent<Text>();
        timetable.subjects = Make("Board Subjects", board.transform, board.transform.position).AddComponent<Text>();
        timetable.noSubjects = Make("Board No Subjects", board.transform, board.transform.position).AddComponent<Text>();
        GameObject ois = Make("OIS2", null, Vector3.zero);
        ois.AddComponent<OIS2Listener>().URL = "http://127.0.0.1:8082/";
        ois.AddComponent<OIS2Controller>();

        return passive;
    }

    /// <summary>
    /// The parent is set before the position, and position is in world space, so the object ends at
    /// pos wherever the parent is.
    /// </summary>
    static GameObject Make(string name, Transform parent, Vector3 pos)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            go.transform.parent = parent;
        }
        go.transform.position = pos;
        return go;
    }

    /// <summary>
    /// Puts component T on a new object and sets its floor; the floors used here are 1 and 2.
    /// </summary>
    static T Point<T>(string name, Transform parent, Vector3 pos, float floor) where T : Destination
    {
        T d = Make(name, parent, pos).AddComponent<T>();
        d.floor = floor;
        return d;
    }

    /// <summary>
    /// Only the names are set; every other field of each parameter keeps its default.
    /// </summary>
    static AnimatorControllerParameter[] Params(params string[] names)
    {
        AnimatorControllerParameter[] ps = new AnimatorControllerParameter[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            ps[i] = new AnimatorControllerParameter();
            ps[i].name = names[i];
        }
        return ps;
    }

    // A door that opens (DoorOpen, Animator) with its waypoint under it
    static DoorWaypoint Door(string name, Transform parent, Vector3 pos, float floor)
    {
        // The waypoint is a child of the door object at the same spot, so DoorWaypoint.onReached
        // finds this DoorOpen through GetComponentInParent.
        GameObject door = Make(name, parent, pos);
        door.AddComponent<Animator>().parameters = Params("Open", "Close");
        door.AddComponent<DoorOpen>();
        return Point<DoorWaypoint>(name + " Waypoint", door.transform, pos, floor);
    }

    static Spawnpoint Spawn(string name, Vector3 pos, DoorWaypoint door)
    {
        // Spawnpoints are always on floor 1, tagged "Respawn" and given a MeshRenderer.
        Spawnpoint s = Point<Spawnpoint>(name, null, pos, 1);
        s.gameObject.tag = "Respawn";
        s.gameObject.AddComponent<MeshRenderer>();
        s.door = door;
        return s;
    }

    static Despawn Exit(string name, Vector3 pos, float floor, DoorWaypoint door)
    {
        // Tagged "Remove"; door is the entrance an outside exit is reached through, or null for an
        // exit inside.
        Despawn d = Point<Despawn>(name, null, pos, floor);
        d.gameObject.tag = "Remove";
        d.door = door;
        return d;
    }

    static void Puller(GameObject container, Vector3 pos)
    {
        // Every puller gets range 5, pull 0.3 and minimum 0.05; getPos moves a point in range by a
        // random factor from 0 to 1.
        PathInfluencer p = Make("Puller", container.transform, pos).AddComponent<PathInfluencer>();
        p.range = 5;
        p.pullStr = 0.3f;
        p.minPull = 0.05f;
    }

    // An actor prefab (a student with emotions and a bubble, an educator or a group)
    static T Walker<T>(string name, bool student) where T : Actor
    {
        // Made with new GameObject rather than Make, so it stays at the origin with no parent.
        GameObject go = new GameObject(name);
        go.layer = LayerMask.NameToLayer("Outside");
        NavMeshAgent agent = go.AddComponent<NavMeshAgent>();
        agent.speed = 6;
        if (typeof(T) == typeof(Actor))
        {
            // Six parameter names, added only when T is exactly Actor, not a subclass such as
            // ActorGroup.
            go.AddComponent<Animator>().parameters = Params("NonSyncro", "Loop", "Type", "Emotion1", "Emotion2", "Emotion3");
        }
        T a = go.AddComponent<T>();
        a.navMeshAgent = agent;
        if (student)
        {
            // The bubble hangs 2 above the actor at the origin and is the only entry of
            // ChanceToEmote.bubble.
            GameObject bubble = Make("Bubble", go.transform, new Vector3(0, 2, 0));
            go.AddComponent<ChanceToEmote>().bubble = new[] { bubble };
        }
        EngineHost.MakePrefab(go);
        return a;
    }

    // A floor's room container: each room has seats, an educator seat, a door, a waypoint and a lamp
    static GameObject Floor(string name, string[] rooms, int floor)
    {
        // Floor 1 gives y 0 and floor 2 gives y 4.
        float y = (floor - 1) * 4;
        GameObject container = Make(name, null, new Vector3(0, y, 0));
        for (int r = 0; r < rooms.Length; r++)
        {
            string n = rooms[r];
            Vector3 p = new Vector3(r * 16, y, 0);
            Transform room = Make(n, container.transform, p).transform;
            // 150 seats in "1037", 30 in "1006" and 24 in every other room.
            int seats = n == "1037" ? 150 : n == "1006" ? 30 : 24;
            for (int i = 0; i < seats; i++)
            {
                // Rows of ten: i % 10 - 4.5 spreads x from -4.5 to 4.5, and i / 10 picks the row
                // at z 2 + row. Seat 23 sits at x -1.5, z 4 from the room point, and the 150 seats
                // of "1037" fill rows out to z 16.
                Point<Seat>(n + " Seat " + i, room, p + new Vector3(i % 10 - 4.5f, 0, 2 + i / 10), floor);
            }
            // The educator seat is at z 1, between the door and the first row.
            Point<EducatorSeat>(n + " Educator Seat", room, p + new Vector3(0, 0, 1), floor);
            // The door sits at z -3, between the room and the corridor at z -6, and its waypoint
            // takes this floor.
            Door(n + " Door", room, p + new Vector3(0, 0, -3), floor);
            // its floor is set by RoomManager
            Make(n + " Room Waypoint", room, p).AddComponent<RoomWaypoint>();
            // The lamp hangs 3 above the room point and 6 into the room.
            GameObject lamp = Make(n + " Ceiling Light", room, p + new Vector3(0, 3, 6));
            lamp.AddComponent<MeshRenderer>();
            CeilingLight light = lamp.AddComponent<CeilingLight>();
            light.EmissiveColor = new Color(1f, 1f, 1f, 1f);
            light.Intensity = 1;
        }
        return container;
    }
}
