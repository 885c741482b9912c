/*
 * Ctrl+L starts a rolling binary profiler capture. Each run of 300 frames goes to its own numbered
 * file under Assets/Data, such as Profiler0.log and then Profiler1.log. Pressing again restarts
 * from file 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Profiling;

public class ProfilerDataLogger : MonoBehaviour
{
    private int fileNumber;

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKey(KeyCode.LeftControl))
        {
            if (Input.GetKeyDown(KeyCode.L))
            {
                // Stops the previous logging loop so that only one coroutine sets
                // Profiler.logFile.
                StopAllCoroutines();
                fileNumber = 0;
                StartCoroutine(DataLogger());
            }
        }
        
    }

    IEnumerator DataLogger()
    {
        while (true)
        {
            var filepath = "Assets/Data/Profiler" + fileNumber + ".log";
            Profiler.logFile = filepath;
            Profiler.enableBinaryLog = true;
            Profiler.enabled = true;
            for (int ticks = 0; ticks < 300; ticks++)
            {
                yield return new WaitForEndOfFrame();
                // Turns profiling back on if anything disabled it during the current 300-frame
                // chunk.
                if (!Profiler.enabled) Profiler.enabled = true;
            }
            fileNumber++;
        }

    }
}
