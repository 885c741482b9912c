/*
 * Checks the scene's light scripts: the sun's pitch against SunPosition for a set time, for the
 * clock or for debug keys, SunColor's change at nine, the ceiling lamps' flicker, the split-screen
 * cameras and the profiler captures. Each test loads the scene, presses keys through TestScene or
 * calls the scripts directly, and runs frames. AssertSunAt compares the sun's x rotation with the
 * computed altitude, and lamps are judged by the emissive colour of their renderer.
 */
using System;
using System.IO;
using System.Linq;
using Assets.Scripts;
using Rennomex;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class LightTests
{
    [Fact]
    public void DebugKeysTurnTheSunFlickerTheLampsAndCaptureTheProfilerOnASplitScreen()
    {
        DeleteCaptures();
        try
        {
            TestScene.Load();
            // The second camera takes the left 350 pixels and the main camera the remaining 1570,
            // which adds up to a 1920 by 1080 screen.
            Assert.Equal(new Rect(0, 0, 350, 1080), GameObject.Find("Second Camera").GetComponent<Camera>().pixelRect);
            Assert.Equal(new Rect(350, 0, 1570, 1080), Camera.main.pixelRect);

            Sun sun = Object.FindObjectOfType<Sun>();
            Press("F1", "N");
            // F1 N puts the sun at midnight today, below the horizon, where its x angle reads over
            // 180.
            Assert.True(sun.transform.eulerAngles.x > 180);
            AssertSunAt(sun, DateTime.Today);
            Press("F1", "D");
            // F1 D puts the sun at noon, with x between 0 and 90.
            Assert.InRange(sun.transform.eulerAngles.x, 0, 90);
            AssertSunAt(sun, DateTime.Today.AddHours(12));
            Press("F1", "Q");
            // F1 Q makes the sun follow the clock again.
            AssertSunAt(sun, Object.FindObjectOfType<TimeManager>().GetTime());

            CeilingLight[] lamps = Object.FindObjectsOfType<CeilingLight>();
            bool[] lit = new bool[lamps.Length];
            TestScene.Keys("F1", "S");
            for (int frame = 0; frame < 90; frame++)
            {
                EngineHost.RunFrame(0.1f);
                for (int i = 0; i < lamps.Length; i++)
                {
                    // A lamp counts once it has been on in any of the 90 frames, 9 s in all, with
                    // its emissive colour at EmissiveColor times Intensity.
                    lit[i] |= lamps[i].IsOn && Emissive(lamps[i]).Equals(lamps[i].EmissiveColor * lamps[i].Intensity);
                }
            }
            Assert.All(lit, Assert.True);
            // No lamp was on before the flicker, so each must end off and black.
            Assert.All(lamps, lamp => Assert.True(!lamp.IsOn && Emissive(lamp).Equals(Color.black)));

            TestScene.Keys("LeftControl", "L");
            Assert.True(File.Exists(Capture(0)));
            TestScene.Run(29);
            Assert.False(File.Exists(Capture(1)));
            // No second capture after 29 s but one within the next 2, so it comes about 30 s after
            // the first.
            Assert.True(TestScene.RunUntil(() => File.Exists(Capture(1)), 2));
        }
        finally
        {
            DeleteCaptures();
        }
    }

    [Fact]
    public void TheSunHoldsASetTimeAndFollowsTheClockAfterStartTime()
    {
        TestScene.Load();
        Sun sun = Object.FindObjectOfType<Sun>();
        TimeManager clock = Object.FindObjectOfType<TimeManager>();

        sun.SetTime(7, 30);
        clock.SetTime("15*00*00");
        TestScene.Run(1);
        // SetTime holds the sun at 7:30 even though the clock reads 15:00.
        AssertSunAt(sun, DateTime.Today.AddHours(7.5));

        sun.StartTime();
        TestScene.Run(0.1f);
        // After StartTime the sun follows the clock, including the jump to 20:00 below.
        AssertSunAt(sun, clock.GetTime());
        clock.SetTime("20*00*00");
        TestScene.Run(0.1f);
        AssertSunAt(sun, clock.GetTime());

        // Noon of 6 May 2026 at 0°N 0°E: the declination is 16.6° north, the sun 73.4° high
        double azimuth, altitude;
        SunPosition.CalculateSunPosition(new DateTime(2026, 5, 6, 12, 0, 0, DateTimeKind.Utc), 0, 0, out azimuth, out altitude);
        // The altitude comes back in radians and is converted to degrees.
        Assert.InRange(altitude * 180 / Math.PI, 73.2, 73.6);
    }

    [Fact]
    public void TheSunTurnsYellowOnceTheClockReachesNineEvenWhenItSkipsThatSecond()
    {
        TestScene.Load();
        TimeManager clock = Object.FindObjectOfType<TimeManager>();
        Light sun = Object.FindObjectOfType<SunColor>().sun;
        Color white = sun.color;

        clock.SetTime("08*59*58");
        TestScene.Run(1);
        // One second before nine, the light keeps its starting colour.
        Assert.Equal(white, sun.color);
        clock.SetTime("09*00*05");
        TestScene.Run(10);
        // The clock skipped 09:00:00 itself, yet the colour must still turn, losing blue.
        Assert.True(sun.color.b < white.b);
    }

    [Fact]
    public void FlickeringLeavesLampsThatWereOnOnAndTheOthersOff()
    {
        TestScene.Load();
        CeilingLight[] lamps = Object.FindObjectsOfType<CeilingLight>();
        for (int i = 0; i < lamps.Length; i += 2)
        {
            // Every second lamp is turned on at half intensity before the flicker.
            lamps[i].Intensity = 0.5f;
            lamps[i].TurnOn();
        }
        Color[] before = lamps.Select(Emissive).ToArray();

        TestScene.Keys("F1", "S");
        TestScene.Run(9);

        Assert.Equal(lamps.Select((lamp, i) => i % 2 == 0), lamps.Select(lamp => lamp.IsOn));
        // Each lamp must keep its on or off state and its emissive colour after 9 s of flicker.
        Assert.Equal(before, lamps.Select(Emissive));
    }

    // The keys' frame, then one for the sun to turn
    static void Press(params string[] keys)
    {
        TestScene.Keys(keys);
        TestScene.Run(0.1f);
    }

    static void AssertSunAt(Sun sun, DateTime time)
    {
        double azimuth, altitude;
        SunPosition.CalculateSunPosition(time, sun.latitude, sun.longitude, out azimuth, out altitude);
        // IEEERemainder folds the difference into the range -180 to 180, so an x of 350 against an
        // altitude of -10° gives 0.
        double difference = Math.IEEERemainder(sun.transform.eulerAngles.x - altitude * 180 / Math.PI, 360);
        Assert.InRange(difference, -0.1, 0.1);
    }

    static Color Emissive(CeilingLight lamp)
    {
        return lamp.GetComponent<MeshRenderer>().emissiveColor;
    }

    static string Capture(int index)
    {
        return "Assets/Data/Profiler" + index + ".log";
    }

    static void DeleteCaptures()
    {
        File.Delete(Capture(0));
        File.Delete(Capture(1));
    }
}
