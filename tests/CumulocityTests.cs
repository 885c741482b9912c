/*
 * Checks the Cumulocity listener against IotServer, a notification server started on a free local
 * port whose URL is handed to the scene's listener through Load's callback. Published room counts
 * must turn into seated students, with any surplus sent away. Replies given straight to
 * ReturnCumulocity, and a listener without credentials, are checked through what they write on the
 * console. Served.Run pauses between frames so the server's threads can answer, and ConsoleLog
 * keeps console output written from several threads so that lines can be counted by how they
 * start.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Servers;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class CumulocityTests
{
    [Fact]
    public void RoomCountsFromTheIotPlatformSeatStudentsAndSendTheSurplusAway()
    {
        IotServer iot = new IotServer();
        string url = Start(iot);
        try
        {
            TestScene.Load(() => GameObject.Find("Passivescripts").GetComponent<CumulocityListener>().url = url);
            Room room = TestScene.Room("1037");

            iot.Publish("1037", "12");
            Assert.True(Served.Run(() => room.getSeatsWhereStudentsAreSitting().Count == 12, 90));
            iot.Publish("1037", "3");
            // Dropping 1037 to 3 must leave three students in the room and exactly three Student
            // objects found, so the other nine were sent off.
            Assert.True(Served.Run(() => room.actorsInRoom() == 3 && Object.FindObjectsOfType<Actor>().Count(a => a.name.StartsWith("Student")) == 3, 90));
        }
        finally
        {
            iot.Stop();
        }
    }

    [Fact]
    public void AReplyGivesItsRoomCountToTheSceneOneWithoutNotificationNothingAndAnUnreadableOneRestartsTheHandshake()
    {
        IotServer iot = new IotServer();
        string url = Start(iot);
        using (ConsoleLog log = new ConsoleLog())
        {
            try
            {
                TestScene.Load(() => GameObject.Find("Passivescripts").GetComponent<CumulocityListener>().url = url);
                // A connect reply as GiveItSomeTime hands it on: the server's body without its brackets
                CumulocityListener listener = Object.FindObjectOfType<CumulocityListener>();
                listener.ReturnCumulocity(
                    "{\"id\":\"7\",\"channel\":\"/Liikumine/1024\",\"data\":{\"room\":\"1024\",\"count\":\"5\"}},{\"id\":\"3\",\"channel\":\"/meta/connect\",\"successful\":true}");
                // The notification for 1024 with count 5 must fill that room with five students.
                Assert.True(TestScene.RunUntil(() => TestScene.Room("1024").actorsInRoom() == 5, 60));
                // A long poll that timed out: the connect reply alone
                listener.ReturnCumulocity("{\"id\":\"3\",\"channel\":\"/meta/connect\",\"successful\":true}");

                iot.Publish("1037", "twelve");
                // A count that is not a number must make the listener start over, logging a second
                // /meta/handshake line.
                Assert.True(Served.Run(() => log.Lines("/meta/handshake") == 2, 300));
            }
            finally
            {
                iot.Stop();
            }
        }
    }

    [Fact]
    public void WithoutCredentialsTheListenerLogsNotAuthorized()
    {
        IotServer iot = new IotServer();
        string url = Start(iot);
        using (ConsoleLog log = new ConsoleLog())
        {
            try
            {
                TestScene.Load(() =>
                {
                    GameObject.Find("Passivescripts").GetComponent<CumulocityListener>().url = url;
                    new GameObject("Listener Without Credentials").AddComponent<ListenerWithoutCredentials>().url = url;
                });
                // Without credentials the server refuses, and the listener must log a line
                // starting with Not authorized.
                Assert.True(Served.Run(() => log.Lines("Not authorized") > 0, 300));
            }
            finally
            {
                iot.Stop();
            }
        }
    }

    static string Start(IotServer iot)
    {
        int port = TestScene.FreePort();
        iot.Start(port);
        // The notification URL on the loopback at the chosen port.
        return "http://127.0.0.1:" + port + "/cep/notifications";
    }

    // The listener as built without user and password: no Authorization header
    class ListenerWithoutCredentials : CumulocityListener
    {
        void Start()
        {
            enabled = false;
            StepZero();
        }
    }
}

/// <summary>
/// Runs the scene while the stand-ins answer: scene time about fifty times faster than the clock.
/// </summary>
public static class Served
{
    public static bool Run(Func<bool> done, float sceneSeconds)
    {
        return TestScene.RunUntil(() =>
        {
            // The 2 ms pause before every check lets the server and listener threads answer
            // between frames, and done is read after it.
            Thread.Sleep(2);
            return done();
        }, sceneSeconds);
    }
}

/// <summary>
/// Keeps what the scripts and the stand-ins write on the console while it is open.
/// </summary>
public sealed class ConsoleLog : IDisposable
{
    readonly StringWriter text = new StringWriter();
    readonly TextWriter shared;
    /// <summary>
    /// Initialised before the constructor body runs, so it holds the writer in use before this log
    /// took over, which Dispose puts back.
    /// </summary>
    readonly TextWriter before = Console.Out;

    public ConsoleLog()
    {
        // TextWriter.Synchronized locks each write on the returned writer, so socket threads and
        // the test can write at the same time.
        shared = TextWriter.Synchronized(text);
        Console.SetOut(shared);
    }

    // How many lines start with the given text
    public int Lines(string start)
    {
        // Locking that same writer keeps writes out while the text is read.
        lock (shared)
        {
            // Splitting on '\n' alone leaves any '\r' at the line ends, which does not affect
            // StartsWith.
            return text.ToString().Split('\n').Count(l => l.StartsWith(start));
        }
    }

    public void Dispose()
    {
        Console.SetOut(before);
    }
}
