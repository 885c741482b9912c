/// <summary>
/// The waypoint inside a room, from which the actors walk to their seats.
/// </summary>
public class RoomWaypoint : DoorWaypoint
{
    private Seat[] seats = new Seat[0];

    public void addSeatsAsOutGoingPaths(Seat[] seats)
    {
        this.seats = seats;
        addAsOutGoingPaths(seats, false);
    }

    public void drawNavmeshPathsWithinRoom()
    {
        foreach (Seat s in seats)
        {
            drawNavmeshPath(getPathTo(s), UnityEngine.Color.green);
        }
    }
}
