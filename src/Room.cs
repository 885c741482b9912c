/*
 * Manages one room's seats and builds the waypoint routes actors take into, out of and between
 * rooms. Free seats wait in a queue and booked seats sit in a set; setSeatForActor moves a seat
 * from the queue to the set, and setSeatFree moves it back. Awake collects the seats, educator
 * seat, light, door and room waypoints from child objects. Removing students first reroutes actors
 * still walking to a seat, then seated ones, and each goes either to a seat in another room or to
 * a despawn point.
 */
using Assets.Scripts;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Room : MonoBehaviour
{
    public CeilingLight Light { get; set; }

    public string number;

    public Queue<Seat> freeSeats;
    HashSet<Seat> takenSeats;

    public EducatorSeat educatorSeat;

    public DoorWaypoint doorWayPoint;
    public RoomWaypoint roomWayPoint;

    private void Awake()
    {
        // Every child seat starts free, queued in hierarchy order. Seats are handed out in that
        // order, and freed seats rejoin at the back.
        freeSeats = new Queue<Seat>(GetComponentsInChildren<Seat>());
        takenSeats = new HashSet<Seat>();
        educatorSeat = GetComponentInChildren<EducatorSeat>();

        // The room number is simply the GameObject's name.
        number = gameObject.name;

        Light = GetComponentInChildren<CeilingLight>();
        if (Light)
        {
            Light.TurnOff();
        }

        DoorOpen o = GetComponentInChildren<DoorOpen>();
        if (o != null)
        {
            // The door waypoint is only searched under the DoorOpen object; without one the room
            // has no door, and its room waypoint serves as the entrance.
            doorWayPoint = o.GetComponentInChildren<DoorWaypoint>();
        }

        roomWayPoint = GetComponentInChildren<RoomWaypoint>();
    }

    public bool hasAnyFreeSeats()
    {
        return (freeSeats.Count != 0);
    }

    /// <summary>
    /// When the queue is empty this books nothing and returns null.
    /// </summary>
    public Seat setSeatForActor(Actor a)
    {
        Seat seat = getFreeSeat();

        if (seat != null)
        {
            seat.bookSeatForActor(a);
            takenSeats.Add(seat);
        }

        return seat;
    }

    private Seat getFreeSeat()
    {
        if (hasAnyFreeSeats())
        {
            return freeSeats.Dequeue();
        }

        return null;
    }

    /// <summary>
    /// A negative amount counts as its absolute value. Actors still walking to seats are taken
    /// first and the remainder comes from seated ones: amount 5 with 2 moving seats leaves 3 for
    /// the seated pass.
    /// </summary>
    public void removeStudentsFromRoom(int amount, Destination destination)
    {
        if (amount < 0)
        {
            amount = -amount;
        }

        int movedStudents = removeStudentsThatAreMovingToRoom(amount, destination);
        removeStudentInRoom(amount - movedStudents, destination);
    }

    /// <summary>
    /// The return value counts moving seats visited, capped at amount, including seats skipped
    /// because their actor is missing or inactive.
    /// </summary>
    private int removeStudentsThatAreMovingToRoom(int amount, Destination destination)
    {
        int i = 0;
        List<Seat> ts = getAllSeatsWhereActorsAreMoving();
        for (; i < amount; i++)
        {
            if (ts.Count <= i)
            {
                break;
            }

            Seat s = ts[i];
            if (s.actor != null && s.actor.gameObject.activeSelf)
            {
                ActorGroup ag = s.actor.GetComponentInParent<ActorGroup>();

                if (ag != null)
                {
                    ag.removeActor(s.actor, false, true);
                }

                ActorPath actorPath;
                // The new route starts where the actor is headed: the path's current target,
                // otherwise its last location, and otherwise this seat when there is no path or
                // neither is set.
                Destination goingToDestination = null;
                if(s.actor.getPath() != null)
                {
                    goingToDestination = s.actor.getPath().movingTowards;
                }
                if(s.actor.getPath() != null && goingToDestination == null)
                {
                    goingToDestination = s.actor.getPath().lastLocation;
                }
                if(goingToDestination == null)
                {
                    goingToDestination = s;
                }

                // A destination tagged "Remove" sends the actor to a random despawn. Any other
                // destination needs a Room among its parents, where a new seat is booked for the
                // actor.
                if (destination.gameObject.tag != "Remove")
                {
                    actorPath = goingToDestination.getPathToB(destination.GetComponentInParent<Room>().setSeatForActor(s.actor));
                }
                else
                {
                    actorPath = goingToDestination.getPathToB(RoomManager.instance.getRandomDespawn());
                }

                // The actor is kept in a local variable because the seat's reference is cleared
                // before the new path is assigned.
                Actor a = s.actor;

                setSeatFree(s);
                s.actor = null;

                a.setPath(actorPath);
                a.goToNextDestination(false);
            }
        }
        return i;
    }

    private int removeStudentInRoom(int amount, Destination destination)
    {
        List<Seat> seats = getSeatsWhereStudentsAreSitting();
        if (doorWayPoint != null)
        {
            // The door waypoint is given the requested amount before any seated actor is rerouted.
            doorWayPoint.actorsLeaving = amount;
        }
        int i = 0;
        for (; i < amount; i++)
        {
            if (seats.Count <= i)
            {
                break;
            }

            Seat s = seats[i];
            ActorPath actorPath;
            if (destination.gameObject.tag != "Remove")
            {
                actorPath = s.getPathToB(destination.GetComponentInParent<Room>().setSeatForActor(s.actor));
            }
            else
            {
                actorPath = s.getPathToB(RoomManager.instance.getRandomDespawn());
            }
            // Seated actors receive their new route through the seat's LeaveSeat, starting from
            // the seat itself.
            s.LeaveSeat(actorPath);
        }

        return i;
    }

    /// <summary>
    /// Targets the other room's entrance (its door if present, else its room waypoint), so the
    /// first overload books seats in that room.
    /// </summary>
    public void removeStudentsFromRoom(int amount, Room destination)
    {
        removeStudentsFromRoom(amount, destination.getRoomEntrance());
    }

    /// <summary>
    /// Route in is door (if any), room waypoint, then a freshly booked seat. The free-seat check
    /// comes first, so a full room gets null and nothing is booked.
    /// </summary>
    public ActorPath getPathToSeat(Actor actor)
    {
        if (!hasAnyFreeSeats())
        {
            return null;
        }

        ActorPath path = new ActorPath();
        if (doorWayPoint != null)
        {
            path.addWaypointToPath(doorWayPoint);
        }
        path.addWaypointToPath(roomWayPoint);
        path.addWaypointToPath(setSeatForActor(actor));
        return path;
    }

    /// <summary>
    /// Reverse route from a booked seat out through the room waypoint and then the door; a seat not
    /// in takenSeats gives null.
    /// </summary>
    public ActorPath getPathFromSeatToRoom(Seat s)
    {
        if (!takenSeats.Contains(s))
        {
            return null;
        }

        ActorPath path = new ActorPath(s);
        path.addWaypointToPath(roomWayPoint);
        if (doorWayPoint != null)
        {
            path.addWaypointToPath(doorWayPoint);
        }
        return path;
    }

    /// <summary>
    /// gets the door of the room if there is one, otherwise returns roomWaypoint
    /// </summary>
    /// <returns>doorWayPoint if there is one in the room, otherwise roomWaypoint</returns>
    public DoorWaypoint getRoomEntrance()
    {
        if (doorWayPoint == null)
        {
            return roomWayPoint;
        }
        else
        {
            return doorWayPoint;
        }
    }

    public void setSeatFree(Seat s)
    {
        // Only seats recorded as taken are requeued, so freeing the same seat twice does not queue
        // it twice.
        if (takenSeats.Contains(s))
        {
            takenSeats.Remove(s);
            freeSeats.Enqueue(s);
        }
    }

    public int actorsInRoom()
    {
        // Counts every booked seat, including those whose actor is still walking there.
        return takenSeats.Count;
    }

    public int numberOfActorsMovingToTheirSeats()
    {
        return getAllSeatsWhereActorsAreMoving().Count;
    }

    /// <summary>
    /// Taken seats are split by isActorMovingTowards; this method and
    /// getSeatsWhereStudentsAreSitting return complementary lists.
    /// </summary>
    public List<Seat> getAllSeatsWhereActorsAreMoving()
    {
        List<Seat> movingSeats = new List<Seat>();
        foreach (Seat s in takenSeats)
        {
            if (s.isActorMovingTowards)
            {
                movingSeats.Add(s);
            }
        }
        return movingSeats;
    }

    public List<Seat> getSeatsWhereStudentsAreSitting()
    {
        List<Seat> sittingSeats = new List<Seat>();
        foreach (Seat s in takenSeats)
        {
            if (!s.isActorMovingTowards)
            {
                sittingSeats.Add(s);
            }
        }
        return sittingSeats;
    }

    public void createRoomWaypoint()
    {
        // Makes a child object at the room's own position to hold the room waypoint.
        GameObject c = new GameObject();

        c.transform.parent = this.transform;
        c.transform.position = this.transform.position;
        c.AddComponent<RoomWaypoint>();
        roomWayPoint = c.GetComponent<RoomWaypoint>();
    }

    public void addAsOutGoingPath(Room other)
    {
        // Links entrance to entrance and skips a room linking to itself.
        if(this != other)
        {
            getRoomEntrance().addAsOutGoingPath(other.getRoomEntrance(), true);
        }
    }

    public void addAsOutGoingPaths(List<Destination> destination, bool addGroupPathToo)
    {
        getRoomEntrance().addAsOutGoingPaths(destination, addGroupPathToo);
    }

    public void addAsOutGoingPaths(List<Despawn> destination)
    {
        getRoomEntrance().addAsOutGoingPaths(destination, true);
    }

    public void addAsOutGoingPaths(List<StairWaypoint> destination)
    {
        getRoomEntrance().addAsOutGoingPaths(destination, true);
    }

    public void addSeatsAsOutGoingPaths()
    {
        // Only seats still in the free queue when this runs are linked from the room waypoint.
        roomWayPoint.addSeatsAsOutGoingPaths(freeSeats.ToArray());
    }

    public void addWaypointsBetweenRoomAndDoor()
    {
        // Rooms with both waypoints get a link in each direction between them.
        if (roomWayPoint != null && doorWayPoint != null)
        {
            roomWayPoint.addAsOutGoingPath(doorWayPoint, false);
            doorWayPoint.addAsOutGoingPath(roomWayPoint, false);
        }
    }

    public bool isEducatorComing()
    {
        // True only while an educator is assigned to the educator seat and has not yet sat down.
        return educatorSeat != null && educatorSeat.educator != null && !educatorSeat.actorHasSatDown;
    }
}
