using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

// The engine stand-in is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the example's scene and runs its frames, as the example does.
/// </summary>
public static class TestScene
{
    /// <summary>
    /// Builds the scene, lets configure change it as an inspector would, and loads it.
    /// </summary>
    public static GameObject Load(Action configure = null)
    {
        GameObject passive = Scene.Build();
        configure?.Invoke();
        EngineHost.LoadScene();
        EngineHost.RunFrame(0.02f);
        return passive;
    }

    /// <summary>
    /// Runs frames of dt seconds until done, for at most the given scene seconds; realTime sleeps
    /// each frame so that sockets and web requests can answer.
    /// </summary>
    public static bool RunUntil(Func<bool> done, float seconds, float dt = 0.1f, bool realTime = false)
    {
        for (float t = 0; t < seconds; t += dt)
        {
            if (done())
            {
                return true;
            }
            EngineHost.RunFrame(dt);
            if (realTime)
            {
                Thread.Sleep((int)(dt * 1000));
            }
        }
        return done();
    }

    public static void Run(float seconds, float dt = 0.1f)
    {
        RunUntil(() => false, seconds, dt);
    }

    public static void Keys(params string[] keys)
    {
        EngineHost.SetKeys(keys);
        EngineHost.RunFrame(0.02f);
    }

    public static Room Room(string name)
    {
        return GameObject.Find(name).GetComponent<Room>();
    }

    public static int FreePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }
}
