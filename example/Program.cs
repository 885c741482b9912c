/*
 * The start: builds the scene, loads it and runs frames in real time, about 30 a second, doing the
 * engine's part. One line of standard input is taken per frame: "quit" ends the run,
 * "inspect NAME" prints the named object as the editor's inspector shows it, and any other line
 * names the keys held and pressed in that frame ("x w", "F1 S", "LeftControl L").
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        // Unity runs in the project folder; the data files are copied next to the binary
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);

        ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        Thread reader = new Thread(() =>
        {
            string read;
            while ((read = Console.ReadLine()) != null)
            {
                lines.Enqueue(read);
            }
        });
        reader.IsBackground = true;

        Scene.Build();
        EngineHost.LoadScene();
        reader.Start();

        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        while (true)
        {
            if (lines.TryDequeue(out string line))
            {
                line = line.Trim();
                if (line == "quit")
                {
                    EngineHost.Quit();
                    return;
                }
                if (line.StartsWith("inspect "))
                {
                    Console.Write(Inspect(line.Substring(8).Trim()));
                }
                else
                {
                    EngineHost.SetKeys(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                }
            }

            double now = clock.Elapsed.TotalSeconds;
            EngineHost.RunFrame((float)(now - last));
            last = now;
            int spent = (int)((clock.Elapsed.TotalSeconds - now) * 1000);
            Thread.Sleep(Math.Max(1, 33 - spent));
        }
    }

    /// <summary>
    /// The named object's position, rotation and each component's public fields.
    /// </summary>
    public static string Inspect(string name)
    {
        GameObject go = GameObject.Find(name);
        if (go == null)
        {
            return "No object named " + name + "\n";
        }

        StringBuilder s = new StringBuilder();
        s.Append(go.name + " position " + go.transform.position + " rotation " + go.transform.eulerAngles + "\n");
        foreach (Component c in go.GetComponentsInChildren<Component>())
        {
            if (c.gameObject != go)
            {
                continue;
            }
            s.Append("  " + c.GetType().Name + "\n");
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                s.Append("    " + f.Name + " = " + Show(f.GetValue(c)) + "\n");
            }
        }
        return s.ToString();
    }

    // Objects as "name (Type)", collections by their size
    static string Show(object v)
    {
        if (v == null)
        {
            return "null";
        }
        if (v is IEnumerable e && !(v is string))
        {
            int n = 0;
            foreach (object o in e)
            {
                n++;
            }
            return (v is Array ? "Length " : "Count ") + n;
        }
        return Convert.ToString(v, CultureInfo.InvariantCulture);
    }
}
