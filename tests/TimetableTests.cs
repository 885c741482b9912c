/*
 * Tests the timetable board (LoadTimetable) and the timetable download (OIS2Listener). The board
 * tests write today's lessons into the streaming-assets file with WriteBoard, load the scene, run
 * frames and read the board's text fields, then put the shipped file back. Private members of
 * LoadTimetable are reached by reflection to pin the clock or clear the lessons. The download
 * tests serve generated JSON from a TimetableServer on a free local port. The listener's URL is
 * set through Load's configure callback, and the tests wait with Served.Run, count log lines
 * through ConsoleLog and inspect the saved file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using Servers;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class TimetableTests
{
    static readonly string BoardFile = Application.streamingAssetsPath + "/timetable_new.json";
    /// <summary>
    /// The download tests expect their result in SavedFile, so they delete it first to make
    /// File.Exists a real sign of a new write.
    /// </summary>
    static readonly string SavedFile = Application.streamingAssetsPath + "/timetable_new2.json";

    [Fact]
    public void TheBoardShowsTheLessonsNowRunningInBothLanguagesByTurnsOrTheNoLessonsLine()
    {
        // The shipped board file is kept in memory and written back in finally.
        string shipped = File.ReadAllText(BoardFile);
        try
        {
            // Not across the start of a slot while the board runs
            while (Slot(DateTime.Now) != Slot(DateTime.Now.AddSeconds(15)))
            {
                // The loop also ends at night, when both calls return null.
                Thread.Sleep(500);
            }
            string now = Slot(DateTime.Now);
            // later always differs from now: 18:15, or 08:15 when now is 18:15 itself. So
            // laterLesson is never running when the board loads.
            string later = now == "18:15 UTC+2" ? "08:15 UTC+2" : "18:15 UTC+2";
            Subject laterLesson = Lesson("1004", later, "Matemaatika", "Mathematics");
            WriteBoard(Lesson("1037", now, "Hajusarvutussüsteemide põhimõtted ja rakendused", "Principles of Distributed Computing Systems"),
                Lesson("1024", now, "Tarkvaratehnika ja projektitöö teine osa", "Software Engineering and Project Work II"), laterLesson);
            TestScene.Load();
            LoadTimetable board = Object.FindObjectOfType<LoadTimetable>();
            // The timetable has no weekend days, and no slot runs at night
            if (DateTime.Now.DayOfWeek != DayOfWeek.Saturday && DateTime.Now.DayOfWeek != DayOfWeek.Sunday && now != null)
            {
                // After 1.5 s the board shows English; 10 s later it has switched to Estonian.
                TestScene.Run(1.5f);
                Assert.Equal("1037\n1024\n", board.ruums.text);
                // Titles longer than 40 characters are cut to 40 characters plus "...".
                // "Principles of Distributed Computing Syst" is 40 characters. "Software
                // Engineering and Project Work II" is exactly 40 characters, so it is left whole.
                Assert.Equal("Principles of Distributed Computing Syst...\nSoftware Engineering and Project Work II\n", board.subjects.text);
                TestScene.Run(10);
                Assert.Equal("Hajusarvutussüsteemide põhimõtted ja rak...\nTarkvaratehnika ja projektitöö teine osa\n", board.subjects.text);

                // The lessons end: the no-lessons line comes back
                FieldInfo lessons = typeof(LoadTimetable).GetField("timetable", BindingFlags.NonPublic | BindingFlags.Instance);
                ((TimetableJson)lessons.GetValue(board)).getRoomsOfDay(DateTime.Now.DayOfWeek).Clear();
                // Today's rooms are cleared in the private timetable field, so on the next refresh
                // nothing is running.
                TestScene.Run(10);
                Assert.Equal(("", "", "Hetkel Delta õppehoones ei toimu tunde"), (board.ruums.text, board.subjects.text, board.noSubjects.text));
            }

            // Only a lesson outside the current slot is written, so this part also runs on
            // weekends and at night.
            WriteBoard(laterLesson);
            TestScene.Load();
            board = Object.FindObjectOfType<LoadTimetable>();
            TestScene.Run(1.5f);
            Assert.Equal(("", "Hetkel Delta õppehoones ei toimu tunde"), (board.ruums.text, board.noSubjects.text));
            TestScene.Run(10);
            // The no-lessons line alternates languages like the subjects do.
            Assert.Equal("There are no ongoing subjects in the Delta building", board.noSubjects.text);
        }
        finally
        {
            File.WriteAllText(BoardFile, shipped);
        }
    }

    [Fact]
    public void TheSlotRunsFromItsStartForTwoHoursAndGetSubjectAtGivesOnlyTheSubjectOfTheSlotAskedFor()
    {
        TestScene.Load();
        LoadTimetable board = Object.FindObjectOfType<LoadTimetable>();
        MethodInfo slot = typeof(LoadTimetable).GetMethod("getCurrentClassStartTime", BindingFlags.NonPublic | BindingFlags.Instance);
        // Setting the private CompareTime field fixes the clock that getCurrentClassStartTime
        // reads.
        FieldInfo clock = typeof(LoadTimetable).GetField("CompareTime", BindingFlags.NonPublic | BindingFlags.Instance);
        // The cases are 7:00, before the first slot; 8:15, a slot's first instant; 20:14:59, the
        // last second of the 18:15 slot; 20:15, where that slot has ended; and 23:00.
        foreach ((TimeSpan time, string running) in new[] { (new TimeSpan(7, 0, 0), null), (new TimeSpan(8, 15, 0), "08:15 UTC+2"),
            (new TimeSpan(20, 14, 59), "18:15 UTC+2"), (new TimeSpan(20, 15, 0), null), (new TimeSpan(23, 0, 0), null) })
        {
            clock.SetValue(board, DateTime.Today.Add(time));
            Assert.Equal(running, slot.Invoke(board, null));
        }

        RoomData room = new RoomData("1037");
        room.subjects.Add(Lesson("1037", "08:15 UTC+2", "Programmeerimine", "Programming"));
        room.subjects.Add(Lesson("1037", "12:15 UTC+2", "Algoritmid", "Algorithms"));

        Assert.Equal("Algorithms", room.getSubjectAt("12:15 UTC+2").en);
        // No subject starts at 10:15 here, so the result is null and not the 08:15 lesson still
        // running.
        Assert.Null(room.getSubjectAt("10:15 UTC+2"));
    }

    [Fact]
    public void TheDownloadPagesThroughAllTimetablesAndSavesTheLessonsAtTheAddressWithTheirStudents()
    {
        // 150 timetables: two at the building (one on the second page), one without an address
        string data = Path.Combine(Path.GetTempPath(), "timetables-" + Guid.NewGuid() + ".json");
        // Weekday code "2" ends up on Tuesday and "4" on Thursday. Registrations are keyed by
        // course_version_uuid, so c5's two groups both belong to course 5.
        File.WriteAllText(data, JsonSerializer.Serialize(new
        {
            year = "2026/2027",
            timetables = Enumerable.Range(1, 150).Select(i => new
            {
                uuid = "t" + i,
                course_events = new[]
                {
                    new
                    {
                        info = new { title = new { et = "Kursus " + i, en = "Course " + i }, course_version_uuid = "c" + i },
                        events = new[]
                        {
                            new
                            {
                                time = new { weekday = new { code = i == 5 ? "2" : i == 130 ? "4" : "1" }, begin_time = "10:15 UTC+2" },
                                location = new { address = i == 5 || i == 130 ? "Harbor Street 5" : i == 60 ? null : "Elm Road 1" },
                                event_type = new { code = "lecture" }
                            }
                        }
                    }
                }
            }),
            registrations = new Dictionary<string, object>
            {
                ["c1"] = new[] { new { uuid = "g0", title = "A", max_size = 20, current_size = 9 } },
                ["c5"] = new[] { new { uuid = "g1", title = "A", max_size = 30, current_size = 12 }, new { uuid = "g3", title = "C", max_size = 30, current_size = 5 } },
                ["c130"] = new[] { new { uuid = "g2", title = "B", max_size = 40, current_size = 31 } }
            }
        }));
        TimetableServer api = new TimetableServer(data);
        int port = TestScene.FreePort();
        api.Start(port);
        // A file left over from an earlier run would make the wait below succeed at once.
        File.Delete(SavedFile);
        using (ConsoleLog log = new ConsoleLog())
        {
            try
            {
                // The callback runs after the scene is built and before it is loaded, so the
                // listener's first request already goes to the local server.
                TestScene.Load(() => Object.FindObjectOfType<OIS2Listener>().URL = "http://127.0.0.1:" + port + "/");
                Assert.True(Served.Run(() => File.Exists(SavedFile), 300));

                // Pages at 1, 101 and the empty one at 201
                Assert.Equal(3, log.Lines("POST /api/timetable"));
                TimetableJson saved = JsonUtility.FromJson<TimetableJson>(File.ReadAllText(SavedFile));
                // Monday is empty although 148 lessons fall on code "1": they are at Elm Road 1 or
                // have no address.
                Assert.Empty(saved.Monday.Rooms);
                // The lesson of two groups once for each, with its size
                List<Subject> tuesday = Assert.Single(saved.Tuesday.Rooms).subjects;
                Subject thursday = Assert.Single(Assert.Single(saved.Thursday.Rooms).subjects);
                // Course 5 becomes one subject per group, g1 with 12 students and g3 with 5, in
                // the registration order.
                Assert.Equal(new[] { ("Course 5", "Harbor Street 5", 12), ("Course 5", "Harbor Street 5", 5) }, tuesday.Select(s => (s.en, s.room, s.students)));
                Assert.Equal(("Course 130", "Harbor Street 5", 31), (thursday.en, thursday.room, thursday.students));
            }
            finally
            {
                api.Stop();
                File.Delete(SavedFile);
                File.Delete(data);
            }
        }
    }

    [Fact]
    public void WithTheTimetableApiDownTheDownloadLogsTheErrorAndWritesNothing()
    {
        File.Delete(SavedFile);
        using (ConsoleLog log = new ConsoleLog())
        {
            // Nothing listens on a port that was just freed, so the academic-year request fails.
            TestScene.Load(() => Object.FindObjectOfType<OIS2Listener>().URL = "http://127.0.0.1:" + TestScene.FreePort() + "/");
            Assert.True(Served.Run(() => log.Lines("Couldnt get academic year info") > 0, 300));
            Assert.False(File.Exists(SavedFile));
        }

        // Down after the academic year: the paging stops at the first page
        string data = Path.GetTempFileName();
        File.WriteAllText(data, "{\"year\":\"2026/2027\"}");
        // This server answers the year request and then stops, so every course request afterwards
        // fails.
        TimetableServer api = new DownAfterTheYear(data);
        int port = TestScene.FreePort();
        api.Start(port);
        using (ConsoleLog log = new ConsoleLog())
        {
            try
            {
                TestScene.Load(() => Object.FindObjectOfType<OIS2Listener>().URL = "http://127.0.0.1:" + port + "/");
                Assert.True(Served.Run(() => log.Lines("Error near getting courses") > 0, 300));
                // 30 more units of waiting show the error is logged once and the paging does not
                // retry.
                Served.Run(() => false, 30);
                Assert.Equal(1, log.Lines("Error near getting courses"));
                Assert.False(File.Exists(SavedFile));
            }
            finally
            {
                api.Stop();
                File.Delete(data);
            }
        }
    }

    // The timetable API that stops once it has answered the first request
    class DownAfterTheYear : TimetableServer
    {
        public DownAfterTheYear(string file) : base(file)
        {
        }

        protected override void Handle(HttpListenerContext ctx)
        {
            // Stopping only after the base answers lets the first request succeed.
            base.Handle(ctx);
            Stop();
        }
    }

    // The slot LoadTimetable takes as running (to the second): the one begun less than two hours ago, if any
    static string Slot(DateTime time)
    {
        // The date and fractions of a second are dropped, so slots are compared to the second.
        TimeSpan now = new TimeSpan(time.Hour, time.Minute, time.Second);
        // Six slots start at 8:15, 10:15, and so on up to 18:15; each runs two hours, so the last
        // ends at 20:15.
        for (int hour = 8; hour <= 18; hour += 2)
        {
            if (now >= new TimeSpan(hour, 15, 0) && now < new TimeSpan(hour + 2, 15, 0))
            {
                return hour.ToString("00") + ":15 UTC+2";
            }
        }
        return null;
    }

    static Subject Lesson(string room, string start, string et, string en)
    {
        // weekday is today's number, so WriteBoard files every lesson under today.
        return new Subject { room = room, start = start, et = et, en = en, weekday = (int)DateTime.Now.DayOfWeek };
    }

    // Today's lessons as the board's file
    static void WriteBoard(params Subject[] lessons)
    {
        TimetableJson timetable = new TimetableJson();
        foreach (Subject lesson in lessons)
        {
            // With ?. a lesson is dropped when getDayByNumber gives null for its weekday.
            timetable.getDayByNumber(lesson.weekday)?.getRoom(lesson.room).subjects.Add(lesson);
        }
        File.WriteAllText(BoardFile, JsonUtility.ToJson(timetable));
    }
}
