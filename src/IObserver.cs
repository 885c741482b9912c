/// <summary>
/// Contract for objects that receive a string message through Notify.
/// </summary>
public interface IObserver
{
    void Notify(string message);
}
