/// <summary>
/// The waypoint at a door: it opens the door it sits under as an actor passes.
/// </summary>
public class DoorWaypoint : Destination
{
    public int actorsLeaving;
    public bool pathsCached;

    public override void onReached(Actor actor)
    {
        DoorOpen door = GetComponentInParent<DoorOpen>();
        if (door != null)
        {
            door.openTheDoor();
        }
        base.onReached(actor);
    }
}
