/*
 * Tests the data client over real sockets and through its observers directly. A config.cfg in the
 * working folder points AsyncClient at a local DataServer or a bare TcpListener, and messages
 * ended by <EOF> must set the TimeManager clock and the WeatherLoad particles, materials, degrees
 * and icon. Other tests feed the client's GenericSubject through Notify and check that each
 * category reaches only its own observers. Socket tests restore the old config, stop their servers
 * and call EngineHost.Quit in finally. They wait in real time or with RunUntilQuickly so that the
 * client's threads can work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Servers;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class DataClientTests
{
    [Fact]
    public void TimeAndSnowFromTheDataServerSetTheClockMaterialsDegreesAndIconAndTheClientReconnects()
    {
        int port = TestScene.FreePort(), iconPort = TestScene.FreePort();
        DataServer server = new DataServer();
        IconServer icons = new IconServer();
        string saved = WriteConfig(port);
        try
        {
            server.Start(port);
            icons.Start(iconPort);
            // The icon URL points at the local IconServer, so the sprite's bytes can be compared
            // with IconServer.Png.
            TestScene.Load(() => Object.FindObjectOfType<WeatherLoad>().weatherImage.url = "http://127.0.0.1:" + iconPort + "/img/w/");
            WeatherLoad load = Object.FindObjectOfType<WeatherLoad>();
            TimeManager clock = Object.FindObjectOfType<TimeManager>();
            // Waits at most 5 s of real time until the client has connected once and a first icon
            // has loaded.
            Assert.True(TestScene.RunUntil(() => server.ClientCount == 1 && load.weatherImage.img.sprite != null, 5, realTime: true));

            server.Send("{\"name\":\"time\",\"state\":{\"timeScale\":2,\"timeId\":\"a\",\"time\":\"08*59*50\"}}");
            Assert.True(TestScene.RunUntil(() => clock.GetTimeScale() == 2, 5, realTime: true));
            // The clock must show 08:59:50 today, or up to 3 s later for the frames run since.
            Assert.InRange((clock.GetTime() - DateTime.Today.Add(new TimeSpan(8, 59, 50))).TotalSeconds, 0, 3);

            // The sprite is cleared so the next wait passes only on an icon loaded for the weather
            // message.
            load.weatherImage.img.sprite = null;
            server.Send("{\"name\":\"weather\",\"state\":{\"id\":600,\"temp\":-5,\"clouds\":20}}");
            Assert.True(TestScene.RunUntil(() => load.weatherImage.img.sprite != null, 5, realTime: true));
            Assert.Equal(IconServer.Png, load.weatherImage.img.sprite.texture.bytes);
            Assert.Equal("-5 °C", load.degrees.text);
            // Id 600 must bring snow at 6000 with rain at 0, and every WeatherMaterial's materials
            // must get a positive _SnowAmount.
            Assert.True(TestScene.RunUntil(() => At(load.snowPart, 6000) && At(load.rainPart, 0), 20));
            Assert.All(Object.FindObjectsOfType<WeatherMaterial>().SelectMany(m => m.GetComponent<Renderer>().materials),
                material => Assert.True(material.GetFloat("_SnowAmount") > 0));

            // Server gone and back: the client reconnects 5 s later
            server.Stop();
            server.Start(port);
            // RunUntilQuickly gives up after 60 half-second frames, that is 30 scene seconds and
            // about 3 s of sleeps.
            Assert.True(RunUntilQuickly(() => server.ClientCount == 1));
        }
        finally
        {
            RestoreConfig(saved);
            server.Stop();
            icons.Stop();
            EngineHost.Quit();
        }
    }

    [Fact]
    public void EveryObserverOfACategoryGetsItsMessagesAndNoOthers()
    {
        GenericSubject subject = new GenericSubject();
        Recorder time = new Recorder(), otherTime = new Recorder(), weather = new Recorder();
        subject.Attach("time", time);
        subject.Attach("time", otherTime);
        subject.Attach("weather", weather);

        subject.Notify("time", "t");
        // No observer is attached to "state", so it reaches none, and weather gets nothing from
        // the time message.
        subject.Notify("state", "s");

        Assert.Equal(new[] { "t" }, time.messages);
        Assert.Equal(new[] { "t" }, otherTime.messages);
        Assert.Empty(weather.messages);
    }

    [Fact]
    public void EveryMessageReadIsHandledOnceCompleteAndTheClientReconnectsWhenTheServerCloses()
    {
        int port = TestScene.FreePort();
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        string saved = WriteConfig(port);
        try
        {
            listener.Start();
            TestScene.Load();
            TimeManager clock = Object.FindObjectOfType<TimeManager>();
            // Poll waits up to 5,000,000 microseconds, 5 s, for the client's connection.
            Assert.True(listener.Server.Poll(5000000, SelectMode.SelectRead));
            NetworkStream stream = listener.AcceptTcpClient().GetStream();

            Write(stream, "{\"name\":\"time\",\"state\":{\"timeScale\":2,");
            TestScene.RunUntil(() => false, 0.5f, realTime: true);
            // Without <EOF> the half message stays unhandled, so the scale is still 1 after half a
            // second.
            Assert.Equal(1, clock.GetTimeScale());

            Write(stream, "\"timeId\":\"a\",\"time\":\"08*00*00\"}}<EOF>");
            // The rest of the message and its <EOF> complete it, and only then is it handled.
            Assert.True(TestScene.RunUntil(() => clock.GetTimeScale() == 2, 5, realTime: true));

            // Two messages in one read, then one with the start of the next
            WeatherLoad load = Object.FindObjectOfType<WeatherLoad>();
            Write(stream, "{\"name\":\"weather\",\"state\":{\"id\":500,\"temp\":4,\"clouds\":20}}<EOF>{\"name\":\"time\",\"state\":{\"timeScale\":1,\"timeId\":\"b\",\"time\":\"09*00*00\"}}<EOF>");
            // Both messages of one write are handled, and the weather message sets TestTemp to 4.
            Assert.True(TestScene.RunUntil(() => load.TestTemp == 4 && clock.GetTimeScale() == 1, 5, realTime: true));
            Write(stream, "{\"name\":\"time\",\"state\":{\"timeScale\":2,\"timeId\":\"c\",\"time\":\"10*00*00\"}}<EOF>{\"name\":\"weather\",\"state\":{\"id\":500,");
            // The second weather message is still open, so only the time message before it can be
            // handled until its end arrives.
            TestScene.RunUntil(() => false, 0.5f, realTime: true);
            Write(stream, "\"temp\":8,\"clouds\":20}}<EOF>");
            // The held-back start of the weather message is joined with its end and gives temp 8.
            Assert.True(TestScene.RunUntil(() => load.TestTemp == 8 && clock.GetTimeScale() == 2, 5, realTime: true));

            // Messages handed on by a socket thread while the frames run arrive each once
            Recorder probe = new Recorder();
            AsyncClient client = Object.FindObjectOfType<AsyncClient>();
            client.Subject.Attach("probe", probe);
            Thread socketThread = new Thread(() =>
            {
                for (int i = 0; i < 20000; i++)
                {
                    client.ProcessContent("{\"name\":\"probe\",\"state\":{}}");
                }
            });
            socketThread.Start();
            while (socketThread.IsAlive)
            {
                // Frames run while the thread keeps handing messages on, so handing on and
                // delivery overlap.
                EngineHost.RunFrame(0.001f);
            }
            // One last frame after the thread ends delivers what it handed on last, and the count
            // must be exactly 20000.
            EngineHost.RunFrame(0.001f);
            Assert.Equal(20000, probe.messages.Count);

            // The server closes the connection: the client connects again 5 s later
            stream.Close();
            // Pending turns true once the client connects again after the close.
            Assert.True(RunUntilQuickly(() => listener.Pending()));
        }
        finally
        {
            RestoreConfig(saved);
            listener.Stop();
            EngineHost.Quit();
        }
    }

    [Fact]
    public void TimeMessagesSetTheScaleAndResetTheClockOnlyForANewTimeId()
    {
        TestScene.Load();
        TimeManager clock = Object.FindObjectOfType<TimeManager>();

        // Scale 2 runs the clock ten times as fast: 0.2 scaled seconds a frame, times 5
        Notify("time", "{\"timeScale\":2,\"timeId\":\"a\",\"time\":\"10*00*00\"}");
        TestScene.Run(1);
        // 10:00:00 plus one second at scale 2, ten times as fast, gives 10:00:10.
        AssertClock(clock, new TimeSpan(10, 0, 10));

        Notify("time", "{\"timeScale\":2,\"timeId\":\"a\",\"time\":\"12*00*00\"}");
        // The timeId is still "a", so the new time is ignored, and with no frame run the clock
        // still shows 10:00:10.
        AssertClock(clock, new TimeSpan(10, 0, 10));

        Notify("time", "{\"timeScale\":1,\"timeId\":\"b\",\"time\":\"12*00*00\"}");
        TestScene.Run(1);
        // The new timeId "b" resets the clock to 12:00:00, and scale 1 adds one second for each
        // second run.
        AssertClock(clock, new TimeSpan(12, 0, 1));
    }

    [Fact]
    public void WeatherIdRangesBringTheirParticlesAndARepeatedMessageChangesNothing()
    {
        TestScene.Load();
        WeatherLoad load = Object.FindObjectOfType<WeatherLoad>();

        Weather(232, 20);
        // Id 232 must raise the sun's intensity to 2 or more within 2 s and bring rain at 2400.
        Assert.True(TestScene.RunUntil(() => load.sun.intensity >= 2, 2));
        Assert.True(Settles(load, 2400, 0));
        Weather(300, 20);
        // 300 gives rain at 1000, and 531 gives 2400 again.
        Assert.True(Settles(load, 1000, 0));
        Weather(531, 20);
        Assert.True(Settles(load, 2400, 0));
        // The rain ramps down to 0 and its particles are switched off
        Weather(622, 20);
        // 622 gives snow at 6000 with the rain switched off.
        Assert.True(Settles(load, 0, 6000));
        Weather(804, 100);
        Assert.True(Settles(load, 0, 0));
        TestScene.Run(10);
        // 804 with clouds at 100 stops both, and 10 s later the sun's intensity lies between 0.5
        // and 0.6.
        Assert.InRange(load.sun.intensity, 0.5f, 0.6f);

        load.degrees.text = "";
        load.sun.intensity = 0.7f;
        // The same message again must change nothing, so the cleared degrees and the hand-set
        // intensity of 0.7 stay.
        Weather(804, 100);
        TestScene.Run(3);
        Assert.Equal("", load.degrees.text);
        Assert.Equal(0.7f, load.sun.intensity);
    }

    class Recorder : IObserver
    {
        public List<string> messages = new List<string>();

        public void Notify(string message)
        {
            messages.Add(message);
        }
    }

    static void Notify(string category, string message)
    {
        // Goes straight to the running client's subject, with no socket involved.
        Object.FindObjectOfType<AsyncClient>().Subject.Notify(category, message);
    }

    static void Weather(int id, int clouds)
    {
        Notify("weather", "{\"id\":" + id + ",\"temp\":20,\"clouds\":" + clouds + "}");
    }

    static bool Settles(WeatherLoad load, float rain, float snow)
    {
        // Allows at most 20 scene seconds for both particle systems to reach their targets.
        return TestScene.RunUntil(() => At(load.rainPart, rain) && At(load.snowPart, snow), 20);
    }

    // At the target rate, and switched off when that is 0
    static bool At(ParticleSystem particles, float target)
    {
        // A target of 0 needs the object inactive, and any other target needs it active.
        return particles.emission.rateOverTime.constant == target && particles.gameObject.activeSelf == target > 0;
    }

    // Frames of 0.5 s (as real time too) that take 50 ms, so that sockets answer and waits pass
    static bool RunUntilQuickly(Func<bool> done)
    {
        // At most 60 frames: done is checked before each frame and once more after the last.
        for (int frame = 0; frame < 60 && !done(); frame++)
        {
            EngineHost.RunFrame(0.5f);
            Thread.Sleep(50);
        }
        return done();
    }

    static void AssertClock(TimeManager clock, TimeSpan expected)
    {
        // Passes within half a second either way of the expected time today.
        Assert.InRange((clock.GetTime() - DateTime.Today.Add(expected)).TotalSeconds, -0.5, 0.5);
    }

    static void Write(NetworkStream stream, string text)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        stream.Write(bytes, 0, bytes.Length);
    }

    // config.cfg in the working folder, where AsyncClient reads it; returns the old text
    static string WriteConfig(int port)
    {
        // null records that no config existed, so RestoreConfig deletes the file instead of
        // rewriting it.
        string saved = File.Exists("config.cfg") ? File.ReadAllText("config.cfg") : null;
        // The connection section that AsyncClient reads, with the loopback address and the test
        // port.
        File.WriteAllText("config.cfg", "[Connection]\nIPAddress = 127.0.0.1\nPort = " + port + "\n");
        return saved;
    }

    static void RestoreConfig(string saved)
    {
        if (saved == null)
        {
            File.Delete("config.cfg");
        }
        else
        {
            File.WriteAllText("config.cfg", saved);
        }
    }
}
