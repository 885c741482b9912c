/*
 * Creates a WeatherObserver at Start, which attaches itself to weather messages; the per-frame
 * Update is empty.
 */
using UnityEngine;

public class WeatherManager : MonoBehaviour
{
    private WeatherObserver listener;
    // Start is called before the first frame update
    void Start()
    {
        listener = new WeatherObserver(this);
    }

    // Update is called once per frame
    void Update()
    {
    }
}
