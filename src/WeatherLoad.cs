/*
 * Drives the scene's weather from a small record: each frame getWeather builds one from TestCode,
 * TestTemp and TestCloud, and Update compares it with the previous frame's record. A new weather
 * id or temperature restarts particle ramps, lightning and WeatherMaterial effects, chosen by id
 * range; a new cloud percentage fades the sun's intensity. The Serializable classes give that
 * record the layout of a current-weather JSON response, and started coroutines are kept so the
 * next change can stop them first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

using Assets.Scripts.Weather;

[Serializable]
public class Coord
{
    public double lon;
    public double lat;
}
[Serializable]
public class Weather
{
    public int id;
    public string main;
    public string description;
    public string icon;
}
[Serializable]
public class Main
{
    public int temp;
    public int pressure;
    public int humidity;
    public int temp_min;
    public int temp_max;
}
[Serializable]
public class Wind
{
    public double speed;
    public int deg;
}
[Serializable]
public class Clouds
{
    public int all;
}
[Serializable]
public class Sys
{
    public int type;
    public int id;
    public double message;
    public string country;
    public int sunrise;
    public int sunset;
}
[Serializable]
public class WeatherJson
{
    public Coord coord;
    public List<Weather> weather;
    /// <summary>
    /// The @ prefix lets the field use the C# keyword base as its name, matching the JSON key.
    /// </summary>
    public string @base;
    public Main main;
    public int visibility;
    public Wind wind;
    public Clouds clouds;
    public int dt;
    public Sys sys;
    public int id;
    public string name;
    public int cod;
}
public class WeatherLoad : MonoBehaviour
{
    // Min max variables used to adjust the effect on rain water meterials
    public float MaxWaterLevel = 0.5f;
    public float MaxRainIntensity = 0.85f;

    // runtime variables for testing purposes
    public float TestCode = 800;
    public float TestTemp = 20;
    public float TestCloud = 20;
    /// <summary>
    /// Divisor applied to WaterRate and snowRate before they reach the materials. Start sets it
    /// from defaultSmoothness, so that inspector value must be nonzero for the rates to stay
    /// finite.
    /// </summary>
    private float Smoothness = 1.0f;

    private TimeManager _timeManager;
    private int _timeScaleMultiplier;

    public Light sun;
    public float rate, snowRate, WaterRate;
    public ParticleSystem rainPart, snowPart;
    public WeatherImage weatherImage;

    private UnityWebRequest www;
    private WeatherJson currentWeather;
    private Coroutine rainCoroutine, snowCoroutine, lightningCoroutine, cloudCoroutine, changeCloudCoroutine;
    private WeatherMaterial[] weatherMaterials;

    public Text degrees;

    private bool test = false;

    private void Start()
    {
        // Materials and the time manager are looked up once, so WeatherMaterial objects created
        // after Start are never driven.
        weatherMaterials = FindObjectsOfType<WeatherMaterial>();
        _timeManager = FindObjectOfType<TimeManager>();
        resetSmoothness();

        foreach (Camera camera in FindObjectsOfType<Camera>())
        {
            camera.depthTextureMode = DepthTextureMode.None;
        }

        RenderTexture.active = null;
        QualitySettings.shadows = ShadowQuality.Disable;
    }

    private void Update()
    {
        _timeScaleMultiplier = _timeManager.GetTimeScaleMultiplier();
        WeatherJson weather = getWeather();

        // Each check returns true while currentWeather is null, so the very first frame runs every
        // branch below.
        if (checkWeatherTempChange(weather))
        {
			degrees.text = weather.main.temp + " °C";
			//if current temp is bellow 0
			if (weather.main.temp < 0)
			{
				// Stops every coroutine on each WeatherMaterial; if the id is also 600 to 622, the
				// snow branch below starts Winterize again in this same frame.
				StopWinterMaterials();
			}

		}

        //if weather id or temp has changed
        if (checkWeatherIdChange(weather) || checkWeatherTempChange(weather))
        {
            StartCoroutine(weatherImage.updateIcon(weather.weather[0].icon));

            //thunderstorm
            if (weather.weather[0].id >= 200 && weather.weather[0].id <= 232)
            {
                // Thunder 200–232, drizzle 300–321, rain 500–531 and clouds 800–804 form one
                // chain. An id outside all four leaves this chain's effects untouched, and 600–622
                // is handled separately below.
                thunder(weather);

            }//drizzle
            else if (weather.weather[0].id >= 300 && weather.weather[0].id <= 321)
            {
                drizzle(weather);

            }//rain
            else if (weather.weather[0].id >= 500 && weather.weather[0].id <= 531)
            {
                rain(weather);

            }//clouds
            else if (weather.weather[0].id >= 800 && weather.weather[0].id <= 804)
            {
                clouds(weather);

            }

            // For any id outside 600–622, the else branch stops only each material's Winterize
            // handle; _SnowAmount stays where it is until Summerize lowers it.
            if (weather.weather[0].id >= 600 && weather.weather[0].id <= 622)
            {
                snow(weather);


            }
            else
            {
                //sets snow to 0 level
                StopWinterMaterialsSnow();

            }


        }

        //if cloud percentage has changed
        if (checkWeatherCloudsChange(weather))
        {
            StopClouds();
            // Maps 0–100 percent cloud to intensity 1 down to 0.5; for example 20 gives 1 − 20/200
            // = 0.9. Convert.ToSingle keeps the division in floating point.
            float cloudAmount = 1 - (Convert.ToSingle(weather.clouds.all) / 200);
            cloudCoroutine = StartCoroutine(ChangeClouds(sun.intensity, cloudAmount));

        }

		// Only a change to a temperature above 0 melts snow; exactly 0 triggers neither this nor
		// the below-zero Winter path in snow.
		if (checkWeatherTempChange(weather) && weather.main.temp > 0)
        {
            // spring change
            foreach (WeatherMaterial mat in weatherMaterials)
			{
                mat.Summer(snowRate / Smoothness);
			}
        }

        currentWeather = weather;

    }

    /// <summary>
    /// Only the weather id, icon, temperature and cloud percentage are filled, and other fields
    /// stay null or zero. The int casts truncate toward zero, so a TestTemp of −0.5 becomes 0.
    /// </summary>
    WeatherJson getWeather()
    {

        WeatherJson weather = new WeatherJson();
        Weather weath = new Weather();
        weath.id = (int)TestCode;
        weath.icon = "01d";
        weather.weather = new List<Weather>();
        weather.weather.Add(weath);
        Main main = new Main();
        main.temp = (int)TestTemp;
        weather.main = main;
        Clouds clo = new Clouds();
        clo.all = (int)TestCloud;
        weather.clouds = clo;
        return weather;
    }

    private bool checkWeatherIdChange(WeatherJson weather)
    {
        if (currentWeather == null)
        {
            return true;
        }

        if (currentWeather.weather[0].id == weather.weather[0].id)
        {
            return false;
        }
        return true;
    }

    private bool checkWeatherTempChange(WeatherJson weather)
    {
        if (currentWeather == null)
        {
            return true;
        }
        if (currentWeather.main.temp == weather.main.temp)
        {
            return false;
        }
        return true;
    }
    private bool checkWeatherCloudsChange(WeatherJson weather)
    {
        if (currentWeather == null)
        {
            return true;
        }
        if (currentWeather.clouds.all == weather.clouds.all)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Rain ramps to 2400 particles per second and snow to 0, and an endless lightning loop starts.
    /// The rain method matches this without lightning, and drizzle also lowers the rain target to
    /// 1000.
    /// </summary>
    private void thunder(WeatherJson weather)
    {

        stopCoroutines();

        rainCoroutine = StartCoroutine(ChangeParticle(2400, rate, rainPart));
        snowCoroutine = StartCoroutine(ChangeParticle(0, rate, snowPart));
        lightningCoroutine = StartCoroutine(lightning());

        foreach (WeatherMaterial mat in weatherMaterials)
        {
            mat.Rain(WaterRate / Smoothness, MaxWaterLevel, MaxRainIntensity);
        }
    }

    private void drizzle(WeatherJson weather)
    {
        stopCoroutines();

        rainCoroutine = StartCoroutine(ChangeParticle(1000, rate, rainPart));
        snowCoroutine = StartCoroutine(ChangeParticle(0, rate, snowPart));

        foreach (WeatherMaterial mat in weatherMaterials)
        {
            mat.Rain(WaterRate / Smoothness, MaxWaterLevel, MaxRainIntensity);
        }
    }

    private void rain(WeatherJson weather)
    {
        stopCoroutines();
        rainCoroutine = StartCoroutine(ChangeParticle(2400, rate, rainPart));
        snowCoroutine = StartCoroutine(ChangeParticle(0, rate, snowPart));

        foreach (WeatherMaterial mat in weatherMaterials)
        {
            mat.Rain(WaterRate / Smoothness, MaxWaterLevel, MaxRainIntensity);
        }
    }

    /// <summary>
    /// Rain goes to 0 and snow to 6000; below zero surfaces gather snow, otherwise they only dry
    /// out at snowRate.
    /// </summary>
    private void snow(WeatherJson weather)
    {
        stopCoroutines();

        rainCoroutine = StartCoroutine(ChangeParticle(0, rate, rainPart));
        snowCoroutine = StartCoroutine(ChangeParticle(6000, rate, snowPart));
        if (weather.main.temp < 0)
		{
            // Winter change
            foreach (WeatherMaterial mat in weatherMaterials)
			{
                mat.Winter(snowRate / Smoothness);
			}
		}
        else
		{
            foreach (WeatherMaterial mat in weatherMaterials)
            {
                mat.NoRain(snowRate / Smoothness);
            }
        }
    }

    /// <summary>
    /// If the cloud percentage also changed this frame, the later cloud branch in Update stops this
    /// fade and starts its own from the same values.
    /// </summary>
    private void clouds(WeatherJson weather)
    {
        StopClouds();
        stopCoroutines();

        rainCoroutine = StartCoroutine(ChangeParticle(0, rate, rainPart));
        snowCoroutine = StartCoroutine(ChangeParticle(0, rate, snowPart));

        foreach (WeatherMaterial mat in weatherMaterials)
        {
            mat.NoRain(WaterRate / Smoothness);
        }

        float cloudAmount = 1 - (Convert.ToSingle(weather.clouds.all) / 200);
        cloudCoroutine = StartCoroutine(ChangeClouds(sun.intensity, cloudAmount));
    }

    /// <summary>
    /// Steps emission by rate each second until within one step, then sets target exactly; from 0
    /// to 2400 with rate 100 it reaches 2300 after 23 steps and then jumps. The sign flip serves
    /// both directions, and a target of 0 or less disables the object again.
    /// </summary>
    private IEnumerator ChangeParticle(float target, float rate, ParticleSystem pSystem)
    {
        pSystem.gameObject.SetActive(true);
        ParticleSystem.EmissionModule emission = pSystem.emission;
        if (target - emission.rateOverTime.constant < 0)
            rate = -rate;
        while (Mathf.Abs(target - emission.rateOverTime.constant) - Mathf.Abs(rate) > 0)
        {
            emission.rateOverTime = new ParticleSystem.MinMaxCurve(emission.rateOverTime.constant + rate);
            yield return new WaitForSeconds(1);
        }
        emission.rateOverTime = new ParticleSystem.MinMaxCurve(target);
        if (target <= 0)
        {
            pSystem.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Runs until stopCoroutines stops it. Each pass flickers the sun through SunCollor, then waits
    /// 1 to 100 seconds, as Next excludes its upper bound. The flicker runs as its own coroutine
    /// and leaves intensity at 1, over any cloud value.
    /// </summary>
    private IEnumerator lightning()
    {
        while (true)
        {
            System.Random rnd = new System.Random();
            int time = rnd.Next(1, 101);
            SunCollor col = new SunCollor();
            IEnumerator coroutineLightning = col.lightning(sun);
            StartCoroutine(coroutineLightning);
            yield return new WaitForSeconds(time);
        }
    }
    /// <summary>
    /// Steps progress by 0.1 once a second, so a fade takes about ten seconds before end is set
    /// exactly.
    /// </summary>
    private IEnumerator ChangeClouds(float start, float end)
    {
		float progress = 0f;

		float increment = 0.1f;

        while (progress < 1)
        {
            sun.intensity = Mathf.Lerp(start, end, progress);
            progress += increment;
            yield return new WaitForSeconds(1);
        }
        sun.intensity = end;
        yield return true;
    }

    private void stopCoroutines()
    {
        if (rainCoroutine != null)
        {
            StopCoroutine(rainCoroutine);
        }
        if (snowCoroutine != null)
        {
            StopCoroutine(snowCoroutine);
        }
        if (lightningCoroutine != null)
        {
            StopCoroutine(lightningCoroutine);
        }
    }
    /// <summary>
    /// Stops every coroutine on each material, so wetting, drying, snowing and melting all freeze
    /// at their current values.
    /// </summary>
    private void StopWinterMaterials()
	{
        foreach (WeatherMaterial weatherMaterial in weatherMaterials)
        {
            weatherMaterial.StopAll();
        }
    }
    private void StopWinterMaterialsSnow()
    {
        foreach(WeatherMaterial weatherMaterial in weatherMaterials)
        {
            weatherMaterial.StopSnow();
        }
    }

    private void StopClouds()
    {

        if (cloudCoroutine != null)
        {
            
            StopCoroutine(cloudCoroutine);
            cloudCoroutine = null;
        }
    }
    public void resetSmoothness()
    {
        Smoothness = defaultSmoothness;
    }

    public void setSmoothness(float smooth)
    {
        Smoothness = smooth;
    }

    public float defaultSmoothness;
}
