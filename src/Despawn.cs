/*
 * Hands an actor that reaches this endpoint back to the actor pool, returning its whole group when
 * it is in one. Paths that end here pass through the optional door first and then this point.
 */
using UnityEngine;

public class Despawn : Destination
{
    public DoorWaypoint door;

    public Despawn()
    {
    }

    public override void onReached(Actor actor)
    {
        removeActor(actor);
    }

    public void removeActor(Actor a)
    {
        // GetComponentInParent also checks the actor's own object, so a null result means the
        // actor is not part of any group.
        ActorGroup ag = a.GetComponentInParent<ActorGroup>();

        if (ag == null)
        {
            ActorPool.instance.returnActorToThePool(a);
        }
        else
        {
            ActorPool.instance.returnGroupToThePool(ag);
        }
    }

    public override ActorPath AddPathEnd(ActorPath path)
    {
        if (door != null)
        {
            path.addWaypointToPath(door);
        }

        path.addWaypointToPath(this);

        return path;
    }
}
