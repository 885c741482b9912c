using UnityEngine;

/// <summary>
/// The educator's seat in a room; it is not one of the students' free seats.
/// </summary>
public class EducatorSeat : Destination
{
    public Actor educator;
    public bool actorHasSatDown;

    public override void onReached(Actor actor)
    {
        actor.navMeshAgent.Warp(transform.position);
        actor.transform.rotation = transform.rotation;
        actorHasSatDown = true;
    }

    public override ActorPath AddPathEnd(ActorPath path)
    {
        return addPathThroughRoom(path);
    }
}
