/*
 * Tracks an actor's route as a queue of destinations plus the leg being walked: lastLocation is
 * where the current leg starts, movingTowards is where it ends. getNextPathStep advances the leg,
 * then getCurrentPath or getCurrentGroupPath supply a NavMeshPath for it. They first use a path
 * stored on lastLocation, fall back to a random room when there is no target, and otherwise
 * compute a new path and store it back on lastLocation.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections;
using System.Collections.Generic;

public class ActorPath
{

    public Queue<Destination> path;
    public Destination lastLocation;
    public Destination movingTowards;
    public NavMeshPath currentPath;

    public ActorPath(Destination endPoint) {
        this.path = new Queue<Destination>();
        this.path.Enqueue(endPoint);

    }

    public ActorPath(Seat endPoint) {
        this.path = new Queue<Destination>();
        this.path.Enqueue(endPoint);
    }

    public ActorPath() {
        this.path = new Queue<Destination>();
    }

    public void addWaypointToPath(Destination wp) {
        path.Enqueue(wp);
    }

    /// <summary>
    /// Trace with queue [A, B]: the first call sets movingTowards to A, lastLocation to A, then
    /// movingTowards to B, and returns true. The next call sets lastLocation to B, finds the queue
    /// empty and returns false, leaving movingTowards at B. A first call on an empty queue throws
    /// InvalidOperationException from Dequeue.
    /// </summary>
    public bool getNextPathStep() {

        if (movingTowards == null)
        {
            movingTowards = path.Dequeue();
        }
        lastLocation = movingTowards;
        if (path.Count != 0)
        {
            movingTowards = path.Dequeue();
        }
        else {
            return false;
        }

        return true;
    }


    /// <summary>
    /// Falls through three sources in order: the path stored on lastLocation, then a path to a
    /// random room if there is no target, then a freshly calculated path.
    /// </summary>
    public NavMeshPath getCurrentPath()
    {

        NavMeshPath np = lastLocation.getPathTo(movingTowards);  //get the current path
        if(np == null && movingTowards == null)  //if no path and moving towards has already been reached
        {
            np = updateMovingTowards(); //update the path
        }

        if (np == null)
        {
            np = calculateNewPath();
        }

        return np;

    }

    /// <summary>
    /// Tries a group-specific path first and otherwise uses the same lookup as getCurrentPath.
    /// </summary>
    public NavMeshPath getCurrentGroupPath() {
        NavMeshPath np = lastLocation.getGroupPathTo(movingTowards);
        if (np == null) {
            np = getCurrentPath();
        }
        return np;
    }

    private NavMeshPath updateMovingTowards() {
        movingTowards = RoomManager.instance.GetRandomRemoveRoomOnFloor(lastLocation.floor);
        return lastLocation.getPathTo(movingTowards);
    }

    /// <summary>
    /// Stores the result on lastLocation, so later calls for the same leg find it through
    /// getPathTo.
    /// </summary>
    private NavMeshPath calculateNewPath() {
        currentPath = new NavMeshPath();
        NavMesh.CalculatePath(lastLocation.getPos(), movingTowards.getPos(), NavMesh.AllAreas, currentPath);
        lastLocation.addNewPath(movingTowards, currentPath);

        return currentPath;
    }

    /// <summary>
    /// Joins only when other's next queued destination also appears in this queue. For example,
    /// this [X, Y] and other [Y, Z] become [X, Y, Z]. An empty other queue makes Peek throw.
    /// </summary>
    public bool combine(ActorPath other) {
        if (!this.path.Contains(other.path.Peek()))
            return false;
        other.path.Dequeue(); //Remove current destination
        while (other.path.Count > 0)
            this.path.Enqueue(other.path.Dequeue()); //Add the remaining

        return true;
    }

    public Destination getEndDestination() {
        if (this.path.Count == 0)
            return null;
        return this.path.ToArray()[this.path.ToArray().Length - 1];
    }
    /// <summary>
    /// Compares only the current targets, not the remaining queues.
    /// </summary>
    public bool hasTheSameDestination(ActorPath other) {
        return this.movingTowards.Equals(other.movingTowards);
    }

    public override string ToString()
    {
        Destination[] path = this.path.ToArray();
        if (path.Length == 0)
            return "path is empty";
        string str = string.Empty;

        if (lastLocation != null)
            str += lastLocation + "->";

        if (movingTowards != null)
            str += movingTowards + "->";

        str += path[0].name;
        for (int i = 1; i < path.Length; i++)
        {
            if (path[i] == null)
                str += "-> NULL";
            else
                str += "->" + path[i].name;
        }

        return str;
    }

}
