/*
 * Attaches to the AsyncClient subject's "weather" messages and copies the id, temp and clouds
 * values of each message onto the WeatherLoad component found at construction.
 */
using SimpleJSON;
using UnityEngine;

public class WeatherObserver : IObserver
{
    private WeatherManager _parent;
    private WeatherLoad _weather;
    
    public WeatherObserver(WeatherManager parent)
    {
        _parent = parent;
        Object.FindObjectOfType<AsyncClient>().Subject.Attach("weather", this);
        _weather = Object.FindObjectOfType<WeatherLoad>();
    }
	
    public void Notify(string message)
    {
        var json = JSON.Parse(message);
        _weather.TestCode = json["id"];
        _weather.TestTemp = json["temp"];
        _weather.TestCloud = json["clouds"];

    }
}
