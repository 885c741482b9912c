/*
 * Joins the AsyncClient subject under "state" when constructed and logs each message it gets.
 */
using UnityEngine;

public class StateObserver : IObserver
{
    private AsyncClient _parent;

    public StateObserver(AsyncClient parent)
    {
        _parent = parent;
        _parent.Subject.Attach("state", this);
    }

    public void Notify(string message)
    {
        Debug.LogFormat("State received: {0}", message);
    }
}
