/*
 * Joins the AsyncClient subject under "time" when constructed and passes each message on to its
 * TimeManager. The time scale is set only when it differs from the current one. The clock is reset
 * only when timeId differs from the last one seen, so repeated messages leave the running clock
 * alone.
 */
using SimpleJSON;
using UnityEngine;

public class TimeObserver : IObserver
{
    private TimeManager _parent;
    private string _timeId;
    
    public TimeObserver(TimeManager parent)
    {
        _parent = parent;
        Object.FindObjectOfType<AsyncClient>().Subject.Attach("time", this);
    }
    public void Notify(string message)
    {
        var json = JSON.Parse(message);
        var timeScale = json["timeScale"].AsInt;
        if (timeScale != _parent.GetTimeScale())
        {
            _parent.SetTimeScale(timeScale);
        }
        
        var timeId = json["timeId"].Value;
        if (timeId != _timeId)
        {
            var time = json["time"].Value;
            Debug.LogFormat ("New time detected (o:{0} vs n:{1}), setting new time to {2}", _timeId, timeId, time);
            _parent.SetTime(time);
            _timeId = timeId;
        }
    }
}
