/*
 * Flickers a Light by stepping its intensity through timed waits; lightning must be run by a
 * MonoBehaviour's StartCoroutine and ends at intensity 1.
 */
using System.Collections;
using UnityEngine;


public class SunCollor
{

    public Light light;

    public IEnumerator lightning(Light light)
    {
		light.intensity = 2f;
        yield return new WaitForSeconds(.02f);
        light.intensity = 1f;
        yield return new WaitForSeconds(.3f);
        light.intensity = 2.5f;
        yield return new WaitForSeconds(.02f);
        light.intensity = 2f;
        yield return new WaitForSeconds(.05f);
        light.intensity = 1f;
    }
}
