using UnityEngine;

/// <summary>
/// A student's seat in a room: booked for the actor walking to it, taken once he sits.
/// </summary>
public class Seat : Destination
{
    public Actor actor;
    public bool isActorMovingTowards;

    public void bookSeatForActor(Actor a)
    {
        actor = a;
        isActorMovingTowards = true;
    }

    public override void onReached(Actor a)
    {
        a.navMeshAgent.Warp(transform.position);
        a.transform.rotation = transform.rotation;
        isActorMovingTowards = false;
    }

    /// <summary>
    /// Frees the seat in its room and sends the actor along the path.
    /// </summary>
    public void LeaveSeat(ActorPath path)
    {
        Actor a = actor;
        GetComponentInParent<Room>().setSeatFree(this);
        actor = null;
        a.setPath(path);
        a.goToNextDestination();
    }

    public override ActorPath AddPathEnd(ActorPath path)
    {
        return addPathThroughRoom(path);
    }

    /// <summary>
    /// A taken seat leaves through the room waypoint and the door first.
    /// </summary>
    public override ActorPath getPathToB(Destination B)
    {
        ActorPath path = GetComponentInParent<Room>().getPathFromSeatToRoom(this);
        if (path == null)
        {
            return base.getPathToB(B);
        }
        return addPathToB(path, B);
    }
}
