/*
 * Holding F1 gives lighting shortcuts: S flickers each ceiling lamp in turn, Q stops the flicker
 * and calls sun.StartTime, N calls SetTime(0, 0) and D calls SetTime(12, 0). Lamps and the sun are
 * looked up once in Start, so lamps created later are not included.
 */
using Assets.Scripts;
using Rennomex;
using System.Collections;
using UnityEngine;

public class LightDebugger : MonoBehaviour
{

    CeilingLight[] lamps;
    int currentLamp = 0;

    /// <summary>
    /// Handle to the running flicker, kept so a new S press or Q can stop it; it stays null until
    /// the first S press.
    /// </summary>
    Coroutine switchCoroutine;

    Sun sun;
    // Start is called before the first frame update
    void Start()
    {
        lamps = FindObjectsOfType<CeilingLight>();

        sun = FindObjectOfType<Sun>();
    }

    IEnumerator switcher()
    {
        // Each lamp is toggled, then toggled back half a second later, so every lamp ends in its
        // original state. A full pass takes one second per lamp.
        foreach (var lamp in lamps)
        {

            if (lamp.IsOn)
            {
                lamp.TurnOff();

            }
            else
            {
                lamp.TurnOn();

            }
            yield return new WaitForSeconds(0.5f);
            if (lamp.IsOn)
            {
                lamp.TurnOff();

            }
            else
            {
                lamp.TurnOn();

            }

            yield return new WaitForSeconds(0.5f);

        }


    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKey(KeyCode.F1))
        {

            if (Input.GetKeyDown(KeyCode.S))
            {
                // Stops any previous flicker first so that two coroutines never toggle the same
                // lamp.
                Stop(switchCoroutine);
                switchCoroutine = StartCoroutine(switcher());

            }
            else if (Input.GetKeyDown(KeyCode.Q))
            {
                Stop(switchCoroutine);
                sun.StartTime();

            }
            else if (Input.GetKeyDown(KeyCode.N))
            {
                sun.SetTime(0, 0);

            }
            else if (Input.GetKeyDown(KeyCode.D))
            {
                sun.SetTime(12, 0);

            }

        }
    }


    private void Stop(Coroutine co)
    {
        // Guards against the null handle before the first flicker has started.
        if (co != null)
        {
            StopCoroutine(co);

        }

    }
}
