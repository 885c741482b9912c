/*
 * Animates shader float properties on this object's materials to show snow, wetness and puddles.
 * Start sorts the renderer's materials into two arrays by shader name and zeroes their properties;
 * Summer, Winter, Rain and NoRain then stop earlier coroutines and start stepping loops. Each loop
 * adds or subtracts rate per pass, waits rate seconds, and ends once no material is left short of
 * its limit, so values can overshoot by up to one step. Wet hands on to Puddles, and RemovePuddles
 * hands on to Dry.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class WeatherMaterial : MonoBehaviour
{
    private Renderer renderer;
    private Material[] snowMaterials, rainyMaterials;
    private Coroutine snowCoroutine;

    public float MaxDisplacement;
    public float MaxSnowAmount = 1;

    private void Start()
    {
        renderer = GetComponent<Renderer>();

        // Reading renderer.materials gives this renderer its own material instances; a material
        // whose shader matches neither name is never touched.
        snowMaterials = renderer.materials.Where(mat => mat.shader.name == "Weather/UltimateShader").ToArray();
        rainyMaterials = renderer.materials.Where(mat => mat.shader.name == "Weather/RainyShader").ToArray();

        foreach (Material mat in snowMaterials)
        {
            mat.SetFloat("_Smoothness", 0);
            mat.SetFloat("_SnowAmount", 0);
        }
        foreach (Material mat in rainyMaterials)
        {
            mat.SetFloat("_Smoothness", 0);
            mat.SetFloat("_RainIntensity", 0);
            mat.SetFloat("_WaterLevel", 0);
            mat.SetFloat("_SnowAmount", 0);
        }
    }

    /// <summary>
    /// Stops only the Winterize handle, so a running wet or drying loop keeps going while snow
    /// melts.
    /// </summary>
    public void Summer(float rate)
    {
        StopSnow();
        StartCoroutine(Summerize(rate));
    }

    public void Winter(float rate)
    {
        // Halts the rain loops and any earlier Winterize, so snow growth and puddle draining then
        // run side by side.
        StopAllCoroutines();
        
		snowCoroutine = StartCoroutine(Winterize(rate));
        StartCoroutine(RemovePuddles(rate));
    }

    public void Rain(float rate, float maxWater, float maxRainIntensity)
    {
		// Stopping everything also halts snow growth or melting, leaving _SnowAmount where it is.
		StopAllCoroutines();
		
        StartCoroutine(Wet(rate, maxWater, maxRainIntensity));
    }

    public void NoRain(float rate)
    {
		StopAllCoroutines();
		
        StartCoroutine(RemovePuddles(rate));
    }
    
    public void StopAll()
    {
        StopAllCoroutines();
    }

    public void StopSnow()
    {
        if (snowCoroutine != null)
        {
            StopCoroutine(snowCoroutine);
            snowCoroutine = null;
        }
    }

    public void StopRain()
    {
        if (snowCoroutine != null)
        {
            StopCoroutine(snowCoroutine);
            snowCoroutine = null;
        }
    }

    /// <summary>
    /// Because rate is both the step and the wait, the time to reach the limit barely depends on
    /// it. With MaxSnowAmount 1, rate 0.1 takes about ten 0.1-second waits and rate 0.01 about a
    /// hundred 0.01-second waits, though no wait lasts less than one frame.
    /// </summary>
    private IEnumerator Winterize(float rate)
    {
        Material[] mats;
        Material[] mats2;
        do
        {
            // Ultimate shader
            mats = snowMaterials.Where(mat => mat.GetFloat("_SnowAmount") < MaxSnowAmount).ToArray();
            foreach (Material mat in mats)
            {
                mat.SetFloat("_SnowAmount", mat.GetFloat("_SnowAmount") + rate);
            }

            // Rainy shader
            mats2 = rainyMaterials.Where(mat => mat.GetFloat("_SnowAmount") < MaxSnowAmount).ToArray();
            foreach (Material mat in mats2)
            {
                mat.SetFloat("_SnowAmount", mat.GetFloat("_SnowAmount") + rate);
            }

            yield return new WaitForSeconds(rate);

        } while (mats.Length > 0 || mats2.Length > 0);
    }

    /// <summary>
    /// Raises _Smoothness to 0.9 first; only after that do water level and rain intensity start
    /// rising in Puddles.
    /// </summary>
    private IEnumerator Wet(float rate, float maxWater, float maxRainIntensity)
    {
        Material[] mats;
        Material[] mats2;
        do
        {
            mats = snowMaterials.Where(mat => mat.GetFloat("_Smoothness") < 0.9).ToArray();
            foreach (Material mat in mats)
            {
                mat.SetFloat("_Smoothness", mat.GetFloat("_Smoothness") + rate);
            }

            // Rainy shader
            mats2 = rainyMaterials.Where(mat => mat.GetFloat("_Smoothness") < 0.9).ToArray();
            foreach (Material mat in mats2)
            {
                mat.SetFloat("_Smoothness", mat.GetFloat("_Smoothness") + rate);
            }

            yield return new WaitForSeconds(rate);

        } while (mats.Length > 0 || mats2.Length > 0);
        
		StartCoroutine(Puddles(rate, maxWater, maxRainIntensity));
    }

    /// <summary>
    /// Lowers _Smoothness to 0 or just below; for example 0.95 with rate 0.1 ends at −0.05.
    /// </summary>
    private IEnumerator Dry(float rate, float maxWater, float maxRainIntensity)
    {
        Material[] mats;
        Material[] mats2;
        do
        {
            mats = snowMaterials.Where(mat => mat.GetFloat("_Smoothness") > 0).ToArray();
            foreach (Material mat in mats)
            {
                mat.SetFloat("_Smoothness", mat.GetFloat("_Smoothness") - rate);
            }

            // Rainy shader
            mats2 = rainyMaterials.Where(mat => mat.GetFloat("_Smoothness") > 0).ToArray();
            foreach (Material mat in mats2)
            {
                mat.SetFloat("_Smoothness", mat.GetFloat("_Smoothness") - rate);
            }

            yield return new WaitForSeconds(rate);
        } while (mats.Length > 0 || mats2.Length > 0);
    }

    private IEnumerator Puddles(float rate, float maxWater, float maxRainIntensity)
    {
        Material[] mats;
        Material[] mats2;
        do
        {
            // Water level and rain intensity each stop at their own limit, and the loop keeps
            // running until both are reached.
            mats = rainyMaterials.Where(mat => mat.GetFloat("_WaterLevel") < maxWater).ToArray();
            foreach (Material mat in mats)
            {
                mat.SetFloat("_WaterLevel", mat.GetFloat("_WaterLevel") + rate);
            }

            // Rain effect
            mats2 = rainyMaterials.Where(mat => mat.GetFloat("_RainIntensity") < maxRainIntensity).ToArray();
            foreach (Material mat in mats2)
            {
                mat.SetFloat("_RainIntensity", mat.GetFloat("_RainIntensity") + rate);
            }

            yield return new WaitForSeconds(rate);

        } while (mats.Length > 0 || mats2.Length > 0);
    }

    /// <summary>
    /// Drains to 0 before Dry runs. Dry is started even when nothing was wet, and then it makes one
    /// empty pass and stops.
    /// </summary>
    private IEnumerator RemovePuddles(float rate)
    {
        Material[] mats;
        Material[] mats2;
        do
        {
            mats = rainyMaterials.Where(mat => mat.GetFloat("_WaterLevel") > 0).ToArray();
            foreach (Material mat in mats)
            {
                mat.SetFloat("_WaterLevel", mat.GetFloat("_WaterLevel") - rate);
            }

            mats2 = rainyMaterials.Where(mat => mat.GetFloat("_RainIntensity") > 0).ToArray();
            foreach (Material mat in mats2)
            {
                mat.SetFloat("_RainIntensity", mat.GetFloat("_RainIntensity") - rate);
            }

            yield return new WaitForSeconds(rate);
        } while (mats.Length > 0 || mats2.Length > 0);

		StartCoroutine(Dry(rate, 0.0f, 0.0f));
    }

    /// <summary>
    /// Mirror of Winterize, lowering _SnowAmount until every material is at 0 or below.
    /// </summary>
    private IEnumerator Summerize(float rate)
    {
        Material[] mats;
        Material[] mats2;
        do
        {
            // Ultimate shader
            mats = snowMaterials.Where(mat => mat.GetFloat("_SnowAmount") > 0).ToArray();
            foreach (Material mat in mats)
            {
                mat.SetFloat("_SnowAmount", mat.GetFloat("_SnowAmount") - rate);
            }

            // Rainy shader
            mats2 = rainyMaterials.Where(mat => mat.GetFloat("_SnowAmount") > 0).ToArray();
            foreach (Material mat in mats2)
            {
                mat.SetFloat("_SnowAmount", mat.GetFloat("_SnowAmount") - rate);
            }

            yield return new WaitForSeconds(rate);

        } while (mats.Length > 0 || mats2.Length > 0);
    }
}
