/*
 * Loads a JSON timetable from the streaming assets folder at start, then every ten seconds lists
 * the rooms with a lesson in the current two-hour slot into three UI text fields. Update refreshes
 * the current date and a whole-second time of day each frame. updateTimetable reads these to pick
 * the day's rooms and a slot label, and that label must match the Subject start strings exactly.
 * Each refresh flips the language flag, so shown text alternates between the two languages.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoadTimetable : MonoBehaviour
{
    /// <summary>
    /// The '*' separators let the fixed slot strings in Start and the string built in Update parse
    /// with one pattern; with no date part, ParseExact fills in the current date.
    /// </summary>
    private string formatString = "HH'*'mm'*'ss";
    public Text ruums;
    public Text subjects;
    public Text noSubjects;

    private string path;
    private string jsonstring;
    private TimetableJson timetable;

    private DateTime myTime;
    private string hours;
    private string minutes;
    private string seconds;

    private bool ThereIsSubjects;

    private TimeSpan time;
    private DateTime CompareTime;
    private DateTime CompareTime_8_15;
    private DateTime CompareTime_10_15;
    private DateTime CompareTime_12_15;
    private DateTime CompareTime_14_15;
    private DateTime CompareTime_16_15;
    private DateTime CompareTime_18_15;

    /// <summary>
    /// Read by setSubjects and the empty-state message, then inverted at the end of every refresh.
    /// </summary>
    private bool Est;

    void Start()
    {
        path = Application.streamingAssetsPath + "/" + "timetable_new.json";
        jsonstring = File.ReadAllText(path);
        timetable = JsonUtility.FromJson<TimetableJson>(jsonstring); // Json to object

        CompareTime_8_15 = DateTime.ParseExact("08*15*00", formatString, null);
        CompareTime_10_15 = DateTime.ParseExact("10*15*00", formatString, null);
        CompareTime_12_15 = DateTime.ParseExact("12*15*00", formatString, null);
        CompareTime_14_15 = DateTime.ParseExact("14*15*00", formatString, null);
        CompareTime_16_15 = DateTime.ParseExact("16*15*00", formatString, null);
        CompareTime_18_15 = DateTime.ParseExact("18*15*00", formatString, null);

        // The first refresh waits one second, so Update has already set myTime and CompareTime;
        // after that it repeats every ten seconds.
        InvokeRepeating("updateTimetable", 1, 10);
    }

    void Update()
    {
        myTime = DateTime.Now;

        time = DateTime.Now.TimeOfDay;

        // HH, mm and ss in ParseExact need two digits each, so each part is zero-padded; for
        // example, 9:05:07 becomes "09*05*07".
        if (time.Hours.ToString().Length == 1)
        {
            hours = "0" + time.Hours;
        }
        else
        {
            hours = time.Hours.ToString();
        }

        if (time.Minutes.ToString().Length == 1)
        {
            minutes = "0" + time.Minutes;
        }
        else
        {
            minutes = time.Minutes.ToString();
        }

        if (time.Seconds.ToString().Length == 1)
        {
            seconds = "0" + time.Seconds;
        }
        else
        {
            seconds = time.Seconds.ToString();
        }

        string CompareTimeTemp = hours + "*" + minutes + "*" + seconds;
        // Rebuilding the value from its parts drops the fractional seconds, so it compares cleanly
        // with the whole-second slot boundaries.
        CompareTime = DateTime.ParseExact(CompareTimeTemp, formatString, null);

        time = DateTime.Now.TimeOfDay;
    }

    private void updateTimetable()
    {
        ruums.text = string.Empty;
        subjects.text = string.Empty;
        noSubjects.text = string.Empty;
        ThereIsSubjects = false;

        // Saturday and Sunday map to no Day and yield an empty list, which leaves ThereIsSubjects
        // false so the no-lesson message is shown.
        List<RoomData> today = timetable.getRoomsOfDay(myTime.DayOfWeek);
        foreach (RoomData room in today)
        {
            // Outside 08:15 to 20:15 the slot label is null, and null never equals a start string,
            // so no subject is found.
            Subject subject = room.getSubjectAt(getCurrentClassStartTime());
            if (subject != null)
            {
                setSubjects(subject, room);
            }
        }
        if (!ThereIsSubjects)
        {
            if (!Est)
            {
                noSubjects.text = "Hetkel Delta õppehoones ei toimu tunde";
            }
            else
            {
                noSubjects.text = "There are no ongoing subjects in the Delta building";
            }
        }
        Est = !Est;
    }

    private void setSubjects(Subject sub, RoomData a)
    {
        ThereIsSubjects = true;
        String subName;
        if (Est)
        {
            subName = sub.et;
        }
        else
        {
            subName = sub.en;
        }
        // Rooms and subject names are appended one line each in step, so line n of one field pairs
        // with line n of the other.
        ruums.text += (a.Id) + "\n";
        subjects.text += subStringName(subName, 40);
    }

    /// <summary>
    /// Cuts names longer than maxLength and appends "..." plus a newline. If the cut ends on a
    /// space, one or two more characters are dropped so the ellipsis does not follow a space. With
    /// 40, a space at position 40 keeps 39 characters, and a space at position 39 keeps 38. Names
    /// of 40 characters or fewer are returned whole with a newline.
    /// </summary>
    private string subStringName(string name, int maxLength)
    {
        if (name.Length > maxLength)
        {
            if (name.Substring(0,maxLength)[name.Substring(0, maxLength).Length-1] == ' ')
            {
                return name.Substring(0, maxLength).Substring(0, name.Substring(0, maxLength).Length - 1) + "..." + "\n";
            }
            else if (name.Substring(0, maxLength)[name.Substring(0, maxLength).Length - 2] == ' ')
            {
                return name.Substring(0, maxLength).Substring(0, name.Substring(0, maxLength).Length - 2) + "..." + "\n";
            }
            else
            {
                return name.Substring(0, maxLength) + "..." + "\n";
            }
        }
        else
        {
            return name + "\n";
        }
    }

    /// <summary>
    /// Each slot includes its start and excludes its end: 10:14:59 gives "08:15 UTC+2" and 10:15:00
    /// gives "10:15 UTC+2". The labels must match the list in RoomData.getSubjectAt.
    /// </summary>
    private string getCurrentClassStartTime()
    {
        if (CompareTime_8_15 <= CompareTime && CompareTime < CompareTime_10_15)
        {
            return "08:15 UTC+2";
        }
        else if (CompareTime_10_15 <= CompareTime && CompareTime < CompareTime_12_15)
        {
            return "10:15 UTC+2";
        }
        else if (CompareTime_12_15 <= CompareTime && CompareTime < CompareTime_14_15)
        {
            return "12:15 UTC+2";
        }
        else if (CompareTime_14_15 <= CompareTime && CompareTime < CompareTime_16_15)
        {
            return "14:15 UTC+2";
        }
        else if (CompareTime_16_15 <= CompareTime && CompareTime < CompareTime_18_15)
        {
            return "16:15 UTC+2";
        }
        else if (CompareTime_18_15 <= CompareTime && CompareTime < CompareTime_18_15.AddHours(2))
        {
            return "18:15 UTC+2";
        }
        else
        {
            return null; // no slot runs before 08:15 or from 20:15
        }
    }
}
