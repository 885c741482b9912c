using UnityEngine;

/// <summary>
/// Where students enter the building: they come from the ActorPool and walk in through the door.
/// </summary>
public class Spawnpoint : Destination
{
    public DoorWaypoint door;

    public Actor spawnActor()
    {
        return ActorPool.instance.instantiateActor(transform.position, transform.rotation);
    }

    /// <summary>
    /// Spawns a group of size actors, each with a seat booked in room, and sets it off.
    /// </summary>
    public void spawnActorGroup(int size, Room room)
    {
        ActorGroup group = ActorPool.instance.instantiateGroup(transform.position, transform.rotation);
        for (int i = 0; i < size; i++)
        {
            Actor a = spawnActor();
            a.setPath(getPathToB(room.setSeatForActor(a)));
            group.addActor(a);
        }
        group.goToNextDestination();
    }

    public override ActorPath getPathToB(Destination B)
    {
        ActorPath path = new ActorPath(this);
        if (door != null)
        {
            path.addWaypointToPath(door);
        }
        return addPathToB(path, B);
    }
}
