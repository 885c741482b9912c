using System;
using System.Collections;
using UnityEngine;

public class SunColor : MonoBehaviour
{

    // Since the dual box models correspond to the real time in a day, it shifts the sunlight color dunging sunset and sunrise

    private string formatString = "HH'*'mm'*'ss";

    private TimeManager _timeManager;

    public Light sun;

    private string hours;
    private string minutes;
    private string seconds;
    private DateTime CompareTimeNow;
    private DateTime CompareTime_9_00;
    private DateTime CompareTime_18_00;
    private TimeSpan time;

    public Color red;
    public Color yellow;

    float smoothness = 0.1f;
    float duration = 1800;

    private bool sunToRedHappening = false;
    private bool sunToYellowHappening = false;
	private Color SunClr;
	private IEnumerator Coroutine;

    void Start()
    {
        _timeManager = FindObjectOfType<TimeManager>();
        //stores the starting color of the sun
        SunClr = sun.color;

        string startTime = "09*00*00";
        string endTime = "18*00*00";

        //parses the start and the end time using the formating string above
        CompareTime_9_00 = DateTime.ParseExact(startTime, formatString, null);
        CompareTime_18_00 = DateTime.ParseExact(endTime, formatString, null);

    }

    void Update()
    {
        TimeSpan before = time; //the time of day at the last frame, zero before the first one
        time = _timeManager.GetTime().TimeOfDay;

        if(time.Hours.ToString().Length == 1)
        {
            hours = "0" + time.Hours;
        }
        else
        {
            hours = time.Hours.ToString();
        }

        if (time.Minutes.ToString().Length == 1)
        {
            minutes = "0" + time.Minutes;
        }
        else
        {
            minutes = time.Minutes.ToString();
        }

        if (time.Seconds.ToString().Length == 1)
        {
            seconds = "0" + time.Seconds;
        }
        else
        {
            seconds = time.Seconds.ToString();
        }
        //parses the time right now using the formating string above
        CompareTimeNow = DateTime.ParseExact(hours + "*" + minutes + "*" + seconds, formatString, null);


        //checks if the clock has reached 9 since the last frame, which can skip that exact second
        if (before != TimeSpan.Zero && before < CompareTime_9_00.TimeOfDay && CompareTime_9_00.TimeOfDay <= CompareTimeNow.TimeOfDay)
        {
            //makes sure that sun should not be shifting at the same time
            if(!sunToYellowHappening){
				sunToYellowHappening = true;
				Debug.Log("Starting SunToYellow");
                Coroutine = SunToYellow(smoothness, duration);
				StartCoroutine(Coroutine);
			}
        }

        //checks if the clock has reached 6 since the last frame, which can skip that exact second
        if (before != TimeSpan.Zero && before < CompareTime_18_00.TimeOfDay && CompareTime_18_00.TimeOfDay <= CompareTimeNow.TimeOfDay)
        {
            //makes sure that sun should not be shifting at the same time
            if (!sunToRedHappening)
            {
                Debug.Log("Starting SunToRed");
                sunToRedHappening = true;
                Coroutine = SunToRed(smoothness, duration);
                StartCoroutine(Coroutine);
            }

        }
    }

    public IEnumerator SunToRed(float smoothness, float duration)
    {
        float progress = 0; //This float will serve as the 3rd parameter of the lerp function.

		float increment = smoothness * _timeManager.GetTimeScaleMultiplier() / duration; //The amount of change to apply.
        while (progress < 1)
        {
            sun.color = Color.Lerp(SunClr, red, progress);
            progress += increment;
            yield return new WaitForSeconds(smoothness);
        }
        SunClr = sun.color;
        sunToRedHappening = false;
        yield return true;
    }

    public IEnumerator SunToYellow(float smoothness, float duration)
    {
        float progress = 0; //This float will serve as the 3rd parameter of the lerp function.

		float increment = smoothness * _timeManager.GetTimeScaleMultiplier() / duration; //The amount of change to apply.
        while (progress < 1)
        {
            sun.color = Color.Lerp(SunClr, yellow, progress);
            progress += increment;
            yield return new WaitForSeconds(smoothness);
        }
        SunClr = sun.color;
        sunToYellowHappening = false;
        yield return true;
    }

}
