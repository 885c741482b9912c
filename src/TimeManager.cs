/*
 * Keeps a simulated clock that runs on scaled frame time and is corrected by server messages
 * through a TimeObserver created at Start. Update builds up the elapsed seconds, and GetTime adds
 * them to the clock at most once per frame, so every caller in the same frame sees the same time.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;

public class TimeManager : MonoBehaviour
{
    private TimeObserver listener;
    private DateTime _time;
    private bool _timeUpdatedThisFrame;
    [SerializeField] private double _timeDifference;
    private int _timeScale = 1;
    private int _timeScaleMultiplier = 1;
    
    
    // Start is called before the first frame update
    void Start()
    {
        listener = new TimeObserver(this);
        _time = DateTime.Now;
    }

    // Update is called once per frame
    void Update()
    {
        _timeUpdatedThisFrame = false;
        // deltaTime is already scaled by Time.timeScale, so at time scale 2 the multiplier of 5
        // makes each real second add 10 simulated seconds.
        _timeDifference += Time.deltaTime * _timeScaleMultiplier;
    }
    
    public DateTime GetTime()
    {
        if (!_timeUpdatedThisFrame)
        {
            _timeUpdatedThisFrame = true;
            _time = _time.AddSeconds(_timeDifference);
            _timeDifference = 0;
        }
        return _time;
    }

    public void SetTime(string time)
    {
        // Expects literal asterisks between the fields, e.g. 14*05*30; because the format has no
        // date part, ParseExact fills in today's date.
        _time = DateTime.ParseExact(time, "HH'*'mm'*'ss", null);
    }

    public void SetTimeScale(int value)
    {
        _timeScale = value;
        Time.timeScale = _timeScale;
        _timeScaleMultiplier = value > 1 ? 5 : 1;
        
    }
    
    public int GetTimeScale()
    {
        return _timeScale;
    }

    public int GetTimeScaleMultiplier()
    {
        return _timeScaleMultiplier;
    }
    
}
