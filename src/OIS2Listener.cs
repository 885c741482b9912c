/*
 * Downloads the timetable in a chain of coroutines and writes the result to a JSON file. First it
 * fetches academic year info, then it pages through the timetable API 100 entries at a time. Each
 * page is filtered to events whose location address contains the requested address. After that it
 * requests the group registrations for every kept event and saves the collected subjects with
 * JsonUtility. Each step starts the next only when it finishes, and the shared eventsInBuilding
 * list carries the data between them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Wrapper that lets JsonUtility read a top-level JSON array, which it cannot parse directly; the
/// response is wrapped as {"array": ...} before parsing.
/// </summary>
[Serializable]
public class Timetables
{
    public List<Timetable> array;
}

[Serializable]
public class Timetable
{
    public string uuid;
    public TimetableInfo info;
    public List<CourseData> course_events;
}
[Serializable]
public class TimetableInfo
{
    public TimetableYear year;
}

[Serializable]
public class TimetableYear
{
    public string code;
}

[Serializable]
public class TimetableSemester
{
    public string code;
}

[Serializable]
public class CourseData
{
    public CourseInfo info;
    public List<CourseEvents> events;

}

[Serializable]
public class CourseInfo
{
    public CourseTitle title;
    public string course_uuid;
    public string course_version_uuid;
    public string course_code;
}
[Serializable]
public class CourseTitle
{
    public string et;
    public string en;
}

[Serializable]
public class CourseEvents
{
    public string uuid;
    public CourseEventState state;
    public CourseEventTime time;
    public CourseEventLocation location;
    public CourseEventType event_type;
    public List<string> group_uuids;
}

[Serializable]
public class CourseEventType
{
    public string code;
}

[Serializable]
public class CourseEventState
{
    public string code;
}
[Serializable]
public class CourseEventTime
{
    public Weekday weekday;
    public string academic_weeks;
    public string since_date;
    public string until_date;
    public string begin_time;
    public string end_time;
}

[Serializable]
public class Weekday
{
    public string code;
}
[Serializable]
public class CourseEventLocation
{
    public string address;
}
[Serializable]
public class CourseGroups
{
    public List<CourseGroup> groups;
}
[Serializable]
public class CourseGroup
{
    public string uuid;
    /// <summary>
    /// Only current_size is read; it becomes the student count of a subject.
    /// </summary>
    public string title;
    public int max_size;
    public int current_size;
}



[Serializable]
public class AcademicYearData
{
    /// <summary>
    /// Only academic_year.code is used, as the year filter in each timetable request.
    /// </summary>
    public AcademicYear academic_year;
    public AcademicYearSeason autumn;
    public AcademicYearSeason spring;
}

[Serializable]
public class AcademicYear
{
    public string code;
}

[Serializable]
public class AcademicYearSeason
{
    public string start;
    public string end;
    public AcademicYearName name;
}

[Serializable]
public class AcademicYearName
{
    
    public string code;
}



public class OIS2Listener : MonoBehaviour
{
    /// <summary>
    /// Filled by filterCourses during paging and read by the registration step; it is reset on
    /// every updateCoursesInBuilding call.
    /// </summary>
    private List<Subject> eventsInBuilding;
    private string timetablepath;
    public AcademicYearData academicYear;
    public string URL = "https://timetable.example/";
    private string address;

    /// <summary>
    /// Entry point. The address is stored for filtering, and the whole chain then runs
    /// asynchronously.
    /// </summary>
    public void updateCoursesInBuilding(String address)
    {
        eventsInBuilding = new List<Subject>();
        timetablepath = Application.streamingAssetsPath + "/timetable_new2.json";
        this.address = address;
        StartCoroutine(updateAcademicYearInfo());


    }

    IEnumerator updateAcademicYearInfo()
    {
        using (UnityWebRequest webRequest = UnityWebRequest.Get(URL + "api/academic/year"))
        {
            yield return webRequest.SendWebRequest();

            // On a network error the chain stops here, and no file is written.
            if (webRequest.isNetworkError)
            {
                Debug.Log("Couldnt get academic year info: " + webRequest.error);
            }
            else
            {
                academicYear = JsonUtility.FromJson<AcademicYearData>(webRequest.downloadHandler.text);
                StartCoroutine(GetAllCourses());
            }
        }
    }

    IEnumerator GetAllCourses()
    {
        int batchSize = 100;
        // Paging is 1-based: batches request start 1, 101, 201 and so on.
        int courseGettingIndex = 1;
       while (true)
        {
            YearData body = SetTimetablePostRequestBody(courseGettingIndex, batchSize);
            using UnityWebRequest request = SetRequestSettings(body);
            courseGettingIndex += batchSize;

            yield return request.SendWebRequest();

            // On a network error the chain stops here, and no file is written.
            if (request.isNetworkError)
            {
                Debug.Log("Error near getting courses: " + request.error);
                yield break;
            }
            else
            {
                
                Timetables coursesData = JsonUtility.FromJson<Timetables>("{ \"array\": " + request.downloadHandler.text + "}");

                // Filtering runs before the empty check; an empty page simply adds nothing.
                filterCourses(coursesData.array);

                // The loop ends only when a successful response holds no timetables.
                if (coursesData.array.Count == 0)
                {
                    break;
                }
            }
        }
        Debug.Log("downloading and filtering lessons completed");
        StartCoroutine(GetNumberOfStudentsRegisteredToEvents());
    }

    private void filterCourses(List<Timetable> timetables)
    {
        foreach (Timetable tt in timetables)
        {
            foreach (CourseData course in tt.course_events)
            {
                foreach (CourseEvents courseEvent in course.events)
                {
                    // Substring match on the event address; events with no address are skipped.
                    if (courseEvent.location.address != null && courseEvent.location.address.Contains(address))
                    {
                        addEventToList(courseEvent, course);
                    }
                }
            }
        }
    }

    IEnumerator GetNumberOfStudentsRegisteredToEvents()
    {
        TimetableJson timetable = new TimetableJson();

        foreach (Subject sub in eventsInBuilding)
        {
            using (UnityWebRequest webRequest = UnityWebRequest.Get(URL + "api/registrations/courses/" + sub.course_version_uuid))
            {
                // Registrations are fetched one course at a time, in the order the events were
                // collected.
                yield return webRequest.SendWebRequest();

                if (webRequest.isNetworkError)
                {
                    Debug.Log("Couldnt get academic year info: " + webRequest.error);
                }
                else
                {
                    CourseGroups courseGroups = JsonUtility.FromJson<CourseGroups>(webRequest.downloadHandler.text);

                    // Responses that parse to null are skipped, so that event is not saved.
                    if (courseGroups != null)
                    {
                        // One Add per returned group, each a copy of the event with that group's size;
                        // a course with no groups adds nothing to the saved timetable.
                        foreach (CourseGroup group in courseGroups.groups)
                        {
                            Subject groupSubject = JsonUtility.FromJson<Subject>(JsonUtility.ToJson(sub));
                            groupSubject.students = group.current_size;
                            timetable.Add(groupSubject);
                        }
                    }
                }
            }
        }
        // The file is written only after every event has been processed, and it replaces the
        // previous contents.
        SaveTimetableToFile(timetable);
    }

    private void SaveTimetableToFile(TimetableJson timetable)
    {

        Debug.Log(JsonUtility.ToJson(timetable));
        System.IO.File.WriteAllText(timetablepath, JsonUtility.ToJson(timetable));
        Debug.Log("Timetable file update completed");

    }

    private void addEventToList(CourseEvents e, CourseData c)
    {
        Subject sub = new Subject();
        sub.start = e.time.begin_time;
        // The weekday code must be a numeric string, or int.Parse throws and the coroutine stops.
        sub.weekday = int.Parse(e.time.weekday.code);
        // The room is stored as the full address string that matched the building filter.
        sub.room = e.location.address;
        sub.en = c.info.title.en;
        sub.et = c.info.title.et;
        sub.course_version_uuid = c.info.course_version_uuid;
        sub.group_uuids = e.group_uuids;
        sub.type = e.event_type.code;
        eventsInBuilding.Add(sub);
    }

    /**
    * Creates an internet request and returns it
    */
    private UnityWebRequest SetRequestSettings(YearData body)
    {
        byte[] bodyRaw = Encoding.UTF8.GetBytes(JsonUtility.ToJson(body));
        UploadHandler uploader = new UploadHandlerRaw(bodyRaw);

        // Post is created with an empty form body, then the upload handler is swapped for raw JSON
        // bytes so the server receives a JSON body.
        UnityWebRequest request = UnityWebRequest.Post(URL + "api/timetable", string.Empty);

        request.uploadHandler = uploader;
        request.uploadHandler.contentType = "application/json";

        request.SetRequestHeader("Content-Type", "application/json");
        request.SetRequestHeader("Accept", "application/json");
        return request;
    }

    /**
    * Creates a map that serves as the POST request body
    */
    private YearData SetTimetablePostRequestBody(int startIndex, int batchSize)
    {
        YearDataFilter filter = new YearDataFilter();
        // Requires academicYear to be set, so it can only run after updateAcademicYearInfo has
        // succeeded. The semester is always "spring".
        filter.academic_year = academicYear.academic_year.code;
        filter.semester = "spring";
        filter.timetable_type = "1";
        YearData request = new YearData();
        request.filter = filter;
        request.start = startIndex;
        request.take = batchSize;
        return request;
    }

    [Serializable]
    protected class YearData
    {
        public YearDataFilter filter;
        public int start;
        public int take;

    }

    [Serializable]
    protected class YearDataFilter
    {
        public string academic_year;
        public string semester;
        public string timetable_type;
    }
}
