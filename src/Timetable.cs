/*
 * Serializable timetable model read with JsonUtility: five weekdays, each holding rooms, and each
 * room holding subjects. Lookups return a DayOfWeek's rooms and a room's subject for a slot label.
 * Add files a subject under its weekday and room, creating the room the first time it appears.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Subject
{
    public string start;
    public string et;
    public string en;
    public string type;
    public string room;
    public string course_version_uuid;
    public List<string> group_uuids;
    /// <summary>
    /// Uses 1 for Monday through 5 for Friday, matching the numbering that getDayByNumber expects.
    /// </summary>
    public int weekday;
    public int students;
    public string Teacher;
}

[Serializable]
public class RoomData
{
    public string Id;
    public List<Subject> subjects;

    public RoomData(string id)
    {
        Id = id;
        subjects = new List<Subject>();
    }

    /// <summary>
    /// Returns the first subject whose start equals startTime, provided that value is one of the
    /// six slot labels. Any other start, or a null startTime, finds nothing.
    /// </summary>
    public Subject getSubjectAt(String startTime)
    {
        string[] times =  { "08:15 UTC+2", "10:15 UTC+2" , "12:15 UTC+2", "14:15 UTC+2", "16:15 UTC+2", "18:15 UTC+2" };
        foreach (Subject s in subjects)
        {
            foreach (string str in times)
            {
                if (s.start == str && str == startTime)
                {
                    return s;
                }
            }
        }
        return null;
    }
}

[Serializable]
public class Day
{
    public List<RoomData> Rooms;

    public Day()
    {
        Rooms = new List<RoomData>();
    }

    /// <summary>
    /// Appends an empty room when the id is missing, so repeated ids always resolve to the same
    /// RoomData.
    /// </summary>
    public RoomData getRoom(string id)
    {
        foreach (RoomData r in Rooms)
        {
            if (r.Id == id)
            {
                return r;
            }
        }
        RoomData newRoom = new RoomData(id);
        Rooms.Add(newRoom);
        return newRoom;
    }
}

[Serializable]
public class TimetableJson
{
    public Day Monday;
    public Day Tuesday;
    public Day Wednesday;
    public Day Thursday;
    public Day Friday;

    public TimetableJson()
    {
        Monday = new Day();
        Tuesday = new Day();
        Wednesday = new Day();
        Thursday = new Day();
        Friday = new Day();
    }

    public List<RoomData> getRoomsOfDay(DayOfWeek day)
    {
        // DayOfWeek numbers Sunday 0 through Saturday 6, so weekends find no Day and get an empty
        // list.
        Day d = getDayByNumber((int)day);
        if (d != null)
            return d.Rooms;
        return new List<RoomData>();
    }

    public Day getDayByNumber(int day)
    {
        if (day == 1)
            return Monday;
        if (day == 2)
            return Tuesday;
        if (day == 3)
            return Wednesday;
        if (day == 4)
            return Thursday;
        if (day == 5)
            return Friday;
        return null;
    }

    internal void Add(Subject sub)
    {
        Day day = getDayByNumber(sub.weekday);
        // Subjects with a weekday outside 1 to 5 are skipped without an error.
        if (day == null)
            return;
        RoomData room = day.getRoom(sub.room);
        room.subjects.Add(sub);
        return;
    }
}
