/*
 * On start, asks the OIS2Listener on the same GameObject to fetch and save the timetable events
 * whose location address contains "Harbor Street 5".
 */
using Assets.Scripts;
using UnityEngine;
using UnityEngine.Networking;

public class OIS2Controller : MonoBehaviour
{

    OIS2Listener ois2Listener;

    // Start is called before the first frame update
    void Start()
    {
        ois2Listener = GetComponent<OIS2Listener> ();
        ois2Listener.updateCoursesInBuilding("Harbor Street 5");
    }
}
