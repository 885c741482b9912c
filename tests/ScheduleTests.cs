/*
 * Tests educator scheduling and timetable reading against a scene built by TestScene.Load. The
 * first test overwrites the project's timetable.json with lessons in room 2029 and checks that the
 * scheduled educator sits down while a second one sent to that room leaves; the original file is
 * restored in finally. The second test spawns educators at every spawn point and checks where they
 * start. The third test checks SubjectType.FileReader on a temporary file and on a missing path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class ScheduleTests
{
    static bool Weekend(DayOfWeek day)
    {
        return day == DayOfWeek.Saturday || day == DayOfWeek.Sunday;
    }

    static string HourAndMinute(DateTime time)
    {
        // HH is 24-hour and zero-padded, so 8:05 pm gives "20:05", the same form as the start
        // strings before " UTC+2".
        return time.ToString("HH:mm", CultureInfo.InvariantCulture);
    }

    [Fact]
    public void AnEducatorDueThisMinuteSitsDownInHisRoomAndASecondOneForThatRoomLeaves()
    {
        string file = Path.Combine(Application.dataPath, "data", "timetable.json");
        string aside = Path.GetTempFileName();
        // The shipped timetable is copied aside before it is overwritten, so finally can restore
        // it even if an assertion throws.
        File.Copy(file, aside, true);
        try
        {
            // This minute and the next, in case the minute turns before the first check
            DateTime now = DateTime.Now;
            // The top-level key is the day's name, for example "Monday", which holds that day's
            // Rooms.
            File.WriteAllText(file, "{\"" + now.DayOfWeek + "\":{\"Rooms\":[{\"Id\":\"2029\",\"subjects\":[{\"start\":\"" + HourAndMinute(now)
                + " UTC+2\",\"room\":\"2029\"},{\"start\":\"" + HourAndMinute(now.AddMinutes(1)) + " UTC+2\",\"room\":\"2029\"}]}]}}");
            TestScene.Load();
            EducatorSeat seat = TestScene.Room("2029").educatorSeat;
            Actor educator = seat.educator;
            if (Weekend(now.DayOfWeek))
            {
                // The timetable has no weekend days
                Assert.Empty(Object.FindObjectsOfType<Actor>());
                return;
            }
            Assert.NotNull(educator);

            ScheduleChecking schedule = Object.FindObjectOfType<ScheduleChecking>();
            schedule.SpawnEducator("2029", schedule.returnRandomSpawnPoint());
            // Single fails unless exactly one Actor besides the seated educator exists, so this
            // also checks that the spawn added just one.
            Actor second = Object.FindObjectsOfType<Actor>().Single(a => a != educator);
            // The second educator is routed to a Despawn, because the room's seat is already
            // taken.
            Assert.IsType<Despawn>(second.getPath().getEndDestination());
            // 50 scene seconds in the default 0.1 s frames is at most 500 frames.
            Assert.True(TestScene.RunUntil(() => seat.actorHasSatDown && !second.gameObject.activeSelf, 50));
            Assert.Same(educator, seat.educator);
            Assert.Equal(seat.transform.position, educator.transform.position);
        }
        finally
        {
            File.Copy(aside, file, true);
            File.Delete(aside);
        }
    }

    [Fact]
    public void AnEducatorSetsOffFromTheSpawnPointWhereHeAppears()
    {
        TestScene.Load();
        ScheduleChecking schedule = Object.FindObjectOfType<ScheduleChecking>();
        foreach (Spawnpoint spawn in Object.FindObjectsOfType<Spawnpoint>())
        {
            for (int i = 0; i < 4; i++)
            {
                Actor[] before = Object.FindObjectsOfType<Actor>();
                schedule.SpawnEducator("2029", spawn);
                // Except(before) isolates the Actor this call created; Single fails if it made
                // none or more than one.
                Actor educator = Object.FindObjectsOfType<Actor>().Except(before).Single();
                Assert.Equal((spawn.transform.position, spawn), (educator.transform.position, educator.getPath().lastLocation));
            }
        }
    }

    [Fact]
    public void SubjectTypeReadsTodaysRoomsWithTheFirstTokenOfEachStartAndNothingWithoutAFile()
    {
        DayOfWeek today = DateTime.Now.DayOfWeek;
        // This day is never today, so its room 1004 must not show up in the result.
        string otherDay = today == DayOfWeek.Monday ? "Tuesday" : "Monday";
        string file = Path.GetTempFileName();
        // The second start has no zone token, so its first token is the whole string "10:15".
        File.WriteAllText(file, "{\"" + today + "\":{\"Rooms\":[{\"Id\":\"1037\",\"subjects\":[{\"start\":\"08:15 UTC+2\"},{\"start\":\"10:15\"}]}]},\""
            + otherDay + "\":{\"Rooms\":[{\"Id\":\"1004\",\"subjects\":[{\"start\":\"12:15 UTC+2\"}]}]}}");
        try
        {
            Dictionary<string, List<string>> expected = new Dictionary<string, List<string>>();
            // On a weekend the expected dictionary stays empty: no rooms are read for that day.
            if (!Weekend(today))
            {
                expected["1037"] = new List<string> { "08:15", "10:15" };
            }
            Assert.Equal(expected, new SubjectType().FileReader(file));
            // A missing file gives an empty dictionary rather than an exception.
            Assert.Empty(new SubjectType().FileReader(file + ".missing"));
        }
        finally
        {
            File.Delete(file);
        }
    }
}
