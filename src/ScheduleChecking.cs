/*
 * Reads today's timetable once at start into a map from room id to start times. After that, once a
 * minute, it spawns an educator prefab for every room whose start time matches the current hour
 * and minute. The educator appears at a random Respawn-tagged point and is given a RoomManager
 * path to the waypoint of the room found by GameObject name. SubjectType does the file reading and
 * keeps only the first space-separated token of each start value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ScheduleChecking : MonoBehaviour
{
    SubjectType timetableReader;
    private Dictionary<String, List<String>> roomToTimes;
    public Actor educator;
    public String file;
    private List<Destination> whereToSpawn;

    // Start is called before the first frame update
    void Start()
    {
        timetableReader = new SubjectType(); 
        // The map is built once, for the weekday at Start, from Assets/data/timetable.json (forward
        // slashes work here and under Windows). If the file is missing the map is empty, and nothing
        // ever spawns.
        roomToTimes = timetableReader.FileReader(Application.dataPath + "/data/timetable.json");
        initSpawns();
        StartCoroutine("CheckEveryMinute");
    }

    void initSpawns()
    {

        whereToSpawn = new List<Destination>();
        // Every Respawn-tagged object must carry a Destination component, or null entries end up
        // in the list.
        GameObject[] spawnpoints = GameObject.FindGameObjectsWithTag("Respawn");
        foreach (GameObject spawnpoint in spawnpoints)
        {
            whereToSpawn.Add(spawnpoint.GetComponent<Destination>());
        }
    }

    IEnumerator CheckEveryMinute()
    {
        while (true)
        {

            foreach (KeyValuePair<String, List<String>> vals in roomToTimes)
            {
                foreach (String value in vals.Value)
                {
                    Debug.Log("Doing stuff here too  " + value);
                    // TimeOfDay.ToString gives hh:mm:ss plus fractions, so the first five
                    // characters are hours and minutes: 09:05:30.12 becomes "09:05". Stored times
                    // must use that exact form.
                    if (DateTime.Now.TimeOfDay.ToString().Substring(0, 5).Equals(value))
                    {
                        SpawnEducator(vals.Key, returnRandomSpawnPoint());
                        // Leaves only the inner loop, so each room gets at most one educator per
                        // check even if a time appears twice.
                        break;
                    }
                }
            }
            // Waits in real time until the next minute of the clock, so that no minute is skipped
            // or checked twice, whatever the time scale.
            yield return new WaitForSecondsRealtime(60 - DateTime.Now.Second);
        }
    }

   

    public void SpawnEducator(String roomname, Destination spawnPoint)
    {
        Debug.Log(roomname);
        Actor a = Instantiate(educator, spawnPoint.transform.position, Quaternion.identity);
        // GameObject.Find needs a scene object named exactly like the room key, carrying a Room
        // component.
        ActorPath p = RoomManager.instance.GiveEducatorPosition(spawnPoint, GameObject.Find(roomname).GetComponent<Room>().roomWayPoint, a);
        a.GetComponent<Actor>().setPath(p);
        a.goToNextDestination();
    }

    public Destination returnRandomSpawnPoint()
    {
        // Random.Range with ints excludes the upper bound, so any index is valid; at least one
        // spawn point must exist.
        return whereToSpawn[UnityEngine.Random.Range(0, whereToSpawn.Count)];
    }

}

/// <summary>
/// Turns the timetable JSON into a map from room Id to start-time strings, keeping only the rooms
/// that getRoomsOfDay returns for the current weekday.
/// </summary>
public class SubjectType
{

    public SubjectType() { }

    //reads json file and gives dictionary of room name -> list of subjects of that room
    public Dictionary<String, List<String>> FileReader(String fileName)
    {
        Dictionary<String, List<String>> RoomToTime = new Dictionary<string, List<string>>();
        // A missing file returns an empty map rather than throwing.
        if (File.Exists(fileName))
        {
            String fileData = System.IO.File.ReadAllText(fileName);

            RoomToTime = RoomToTimeReturner(fileData);
        }
        return RoomToTime;


    }

    protected Dictionary<String, List<String>> SubjectIterator(List<RoomData> ListOfRooms)
    {
        Dictionary<String, List<String>> Subjects = new Dictionary<string, List<string>>();
        for (int i = 0; i < ListOfRooms.Count; i++)
        {
            List<String> times = new List<string>();
            List<Subject> subjects = ListOfRooms[i].subjects;
            for (int j = 0; j < subjects.Count; j++)
            {
                // Keeps the text before the first space. For example, "08:15 x" gives "08:15", and
                // a start with no space is kept whole.
                times.Add((subjects[j].start.Split(' '))[0]);
            }
            // Dictionary.Add throws on a duplicate room Id, so room Ids in the day's list must be
            // unique.
            Subjects.Add(ListOfRooms[i].Id, times);
        }
        return Subjects;
    }
    //returns dictionary of room name -> list of subjects of that room
    public Dictionary<String, List<String>> RoomToTimeReturner(String file)
    {
        TimetableJson timetable = JsonUtility.FromJson<TimetableJson>(file);
        // The weekday comes from DateTime.Now at the moment of reading.
        List<RoomData> ListOfRooms = timetable.getRoomsOfDay(DateTime.Now.DayOfWeek);
        
        if (ListOfRooms.Count == 0)
        {
            return new Dictionary<string, List<string>>();
        }
        return SubjectIterator(ListOfRooms);
    }
}
