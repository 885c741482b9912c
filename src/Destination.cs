using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// A point that a path runs through. It keeps the navmesh paths to the points it leads to, which
/// RoomManager caches at start and ActorPath adds to when it had to calculate one.
/// </summary>
public class Destination : MonoBehaviour
{
    public float floor;

    private Dictionary<Destination, NavMeshPath> paths = new Dictionary<Destination, NavMeshPath>();
    private Dictionary<Destination, NavMeshPath> groupPaths = new Dictionary<Destination, NavMeshPath>();

    /// <summary>
    /// Gets the position to head to, pulled by every path influencer of this floor that is in range.
    /// </summary>
    public Vector3 getPos()
    {
        Vector3 pos = transform.position;
        foreach (PathInfluencer puller in RoomManager.instance.getPathPullersOnFloor(floor))
        {
            if (puller.isInRange(pos))
            {
                pos = puller.movePoint(pos, Random.Range(0f, 1f));
            }
        }
        return pos;
    }

    /// <summary>
    /// Called when an actor reaches this point; a plain waypoint sends him on.
    /// </summary>
    public virtual void onReached(Actor actor)
    {
        actor.goToNextDestination();
    }

    /// <summary>
    /// Appends the way into this point to the path.
    /// </summary>
    public virtual ActorPath AddPathEnd(ActorPath path)
    {
        path.addWaypointToPath(this);
        return path;
    }

    /// <summary>
    /// Gets a path from this point to B, over the stairs when they are on different floors.
    /// </summary>
    public virtual ActorPath getPathToB(Destination B)
    {
        return addPathToB(new ActorPath(this), B);
    }

    protected ActorPath addPathToB(ActorPath path, Destination B)
    {
        if (floor != B.floor)
        {
            path.addWaypointToPath(RoomManager.instance.getStairWaypointBetweenAB(this, B));
        }
        return B.AddPathEnd(path);
    }

    /// <summary>
    /// Enters the room that holds this point through its door (if any) and its waypoint.
    /// </summary>
    protected ActorPath addPathThroughRoom(ActorPath path)
    {
        Room room = GetComponentInParent<Room>();
        if (room.doorWayPoint != null)
        {
            path.addWaypointToPath(room.doorWayPoint);
        }
        path.addWaypointToPath(room.roomWayPoint);
        path.addWaypointToPath(this);
        return path;
    }

    public void addAsOutGoingPath(Destination destination, bool addGroupPathToo)
    {
        NavMeshPath path = new NavMeshPath();
        if (NavMesh.CalculatePath(getPos(), destination.getPos(), NavMesh.AllAreas, path))
        {
            paths[destination] = path;
            if (addGroupPathToo)
            {
                groupPaths[destination] = path;
            }
        }
    }

    public void addAsOutGoingPaths(IEnumerable<Destination> destinations, bool addGroupPathToo)
    {
        foreach (Destination d in destinations)
        {
            addAsOutGoingPath(d, addGroupPathToo);
        }
    }

    public void addAsOutGoingPaths(IEnumerable<Room> rooms, bool addGroupPathToo)
    {
        foreach (Room r in rooms)
        {
            addAsOutGoingPath(r.getRoomEntrance(), addGroupPathToo);
        }
    }

    public void addNewPath(Destination destination, NavMeshPath path)
    {
        paths[destination] = path;
    }

    public NavMeshPath getPathTo(Destination destination)
    {
        NavMeshPath path = null;
        if (destination != null)
        {
            paths.TryGetValue(destination, out path);
        }
        return path;
    }

    public NavMeshPath getGroupPathTo(Destination destination)
    {
        NavMeshPath path = null;
        if (destination != null)
        {
            groupPaths.TryGetValue(destination, out path);
        }
        return path;
    }

    public void drawNavmeshPaths()
    {
        foreach (NavMeshPath path in paths.Values)
        {
            drawNavmeshPath(path, Color.blue);
        }
    }

    public void drawNavmeshPath(NavMeshPath path, Color color)
    {
        if (path == null)
        {
            return;
        }
        for (int i = 0; i < path.corners.Length - 1; i++)
        {
            Debug.DrawLine(path.corners[i], path.corners[i + 1], color);
        }
    }
}
