/*
 * Keeps one observer list per category string and passes each message on to it. Attach creates a
 * category's list on first use, and Notify calls the observers of that category in the order they
 * were attached. An observer attached twice is called twice. A category that no one attached to is
 * ignored.
 */
using System.Collections.Generic;

/// <summary>
/// Routes each message of a category to every observer attached under that category.
/// </summary>
public class GenericSubject
{
    private readonly Dictionary<string, List<IObserver>> _observers = new Dictionary<string, List<IObserver>>();

    public void Attach(string category, IObserver observer)
    {
        if (!_observers.ContainsKey(category))
        {
            _observers.Add(category, new List<IObserver>());
        }
        _observers[category].Add(observer);
    }

    public void Notify(string category, string message)
    {
        List<IObserver> observers;
        if (_observers.TryGetValue(category, out observers))
        {
            foreach (IObserver observer in observers)
            {
                observer.Notify(message);
            }
        }
    }
}
