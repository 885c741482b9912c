/// <summary>
/// The waypoint at the stairs: passing it switches the actor's floor layer.
/// </summary>
public class StairWaypoint : Destination
{
    public override void onReached(Actor actor)
    {
        actor.changeLayer();
        base.onReached(actor);
    }
}
