/*
 * Debug keys for WeatherLoad. While F2 is held, one key press writes a test weather id or
 * temperature, which WeatherLoad reads into its next frame's weather record. The same press sets
 * smoothness to 10, dividing its material step rates tenfold. Q restores id 800, 20 degrees and
 * the default smoothness.
 */
using UnityEngine;

public class WeatherDebugger : MonoBehaviour
{
    private WeatherLoad weatherLoad;

    private void Start()
    {
        weatherLoad = FindObjectOfType<WeatherLoad>();
    }

    private void Update()
    {
        // GetKey stays true while F2 is held, but GetKeyDown fires only on the frame of the press.
        if (Input.GetKey(KeyCode.F2))
        {
            if (Input.GetKeyDown(KeyCode.S)) //snow
            {
                weatherLoad.TestCode = 600;
                weatherLoad.setSmoothness(10f);

			}
			else if (Input.GetKeyDown(KeyCode.R)) // rain
			{
				weatherLoad.TestCode = 500;
				weatherLoad.setSmoothness(10f);

			}
			else if (Input.GetKeyDown(KeyCode.L)) // thunder
			{
				weatherLoad.TestCode = 200;
				weatherLoad.setSmoothness(10f);

			}
			else if (Input.GetKeyDown(KeyCode.C)) // below zero
			{
				weatherLoad.TestTemp = -20;
				weatherLoad.setSmoothness(10f);

			}
			else if (Input.GetKeyDown(KeyCode.H)) // Above zero
            {
                weatherLoad.TestTemp = 20;
                weatherLoad.setSmoothness(10f);
            }
            else if (Input.GetKeyDown(KeyCode.Q)) // set normal
            {
                weatherLoad.TestCode = 800;
                weatherLoad.TestTemp = 20;
                weatherLoad.resetSmoothness();
            }
        }
    }
}
