using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class SpawnBasedOnData : MonoBehaviour
{

	public List<Spawnpoint> spawns = new List<Spawnpoint>();
	private RoomManager roomManager;
	private int[] groupWeights;
	private int updateTime;
	private int GlobalTestVariableForUseCases;
	// Data
	private Dictionary<String,int> memory = new Dictionary<string, int>(); //Seat measurement cumulocity data
	private Dictionary<String, int> toRemove = new Dictionary<string, int>();
	private Dictionary<String, int> toAdd = new Dictionary<string, int>();

	// Rooms
	private Dictionary<String, Room> nameToRoom = new Dictionary<string, Room>();

	// Use this for initialization
	void Start ()
	{
		updateTime = 10;
		roomManager = RoomManager.instance;
		StartCoroutine("Spawn");
		groupWeights = new int[]{1, 1, 1, 1, 1, 1, 1, 2, 2, 3, 4};

		initNameToRoom();
	}

	void initNameToRoom()
	{
		foreach (Room room in RoomManager.instance.firstFloorRooms)
		{
			nameToRoom.Add(room.name, room);

		}

		foreach (Room room in RoomManager.instance.secondFloorRooms)
		{
			nameToRoom.Add(room.name, room);
		}
	}

	private IEnumerator Spawn()
	{
		while (true)
		{
			UpdateRooms();
			yield return new WaitForSeconds(updateTime);
		}
    }

	public void SetCumulocityData(String data, int amount)
	{
		if (memory.ContainsKey(data))
			memory[data] = amount;
		else
			memory.Add(data, amount);
	}


	private void UpdateRooms()
	{
		// If data changed
		foreach (var pair in memory)
		{
			SetActorsInRoom(pair.Value,pair.Key);
		}

		memory = new Dictionary<string, int>();

		// Distributes
		Distribute();

	}


	// This method saves the students
	public void SetActorsInRoom(int amount, String nameOfRoom)
	{
		Calculations(amount,GameObject.Find(nameOfRoom).GetComponent<Room>());
	}

	private void Calculations(int amount, Room destination)
	{
		//Gets the amount of students
		int students = 0;
		Room theRoom = destination.GetComponent<Room>();
		if (theRoom != null)
		{
			students = theRoom.actorsInRoom();
		}
		
		if (theRoom.isEducatorComing())
		{
			students--; //When the educator is coming in the room & is the only actor(s) in there do not remove him!
		}

		String name = destination.name;

		// If there are more students
		if (students < amount)
		{
			//Add them to an adding list
			if(!toAdd.ContainsKey(name))
				toAdd.Add(name, amount-students);
			else
				toAdd[name] = amount- students;
		}
		else if (students > amount)
		{
			//Add them to an removing list
			if(!toRemove.ContainsKey(name))
				toRemove.Add(name, amount-students);
			else
				toRemove[name] = amount-students;
		}
	}

	private void Distribute()
	{
		foreach (string roomToAdd in toAdd.Keys.ToList())
		{
			int amountToAdd = toAdd[roomToAdd];


			// Goes trough every room
			foreach (string roomToRemove in toRemove.Keys.ToList())
			{

				// Gets the amount it needs to remove, we wanted a -int first but this is easier to work with when subtracting.
				int amountToRemove = -toRemove[roomToRemove];
				// If the amount it needs to remove bigger than 0, continue to work.
				if (amountToRemove > 0)
				{
					// if the amount to add is bigger than or equals the amount to remove...
					if (amountToAdd >= amountToRemove)
					{
						nameToRoom[roomToRemove].removeStudentsFromRoom(amountToRemove, nameToRoom[roomToAdd]);
						toAdd[roomToAdd] = amountToAdd - amountToRemove; //Since we're going to remove; this reduces the amount of people we have to add

						toRemove[roomToRemove] = 0; //sets it to zero because it has no people left to remove
					}
					else
					{
						nameToRoom[roomToRemove].removeStudentsFromRoom(amountToAdd, nameToRoom[roomToAdd]);

						toRemove[roomToRemove] = amountToAdd - amountToRemove;
						toAdd[roomToAdd] = 0;
					}
					amountToAdd = toAdd[roomToAdd];

				}
			}
		}
		DetermineChange();

	}

	private void DetermineChange()
	{
		// if there are are people to add spawn them
		foreach (string roomToAdd in toAdd.Keys.ToList())
		{
			if (toAdd[roomToAdd] > 0)
			{
				int count = toAdd[roomToAdd]; //Current amount of people in a room already came
				StartCoroutine(SpawnSlowly(nameToRoom[roomToAdd], count));

				toAdd.Remove(roomToAdd);
			}
		}

		foreach (string roomToRemove in toRemove.Keys)
		{
			nameToRoom[roomToRemove].removeStudentsFromRoom(toRemove[roomToRemove], roomManager.GetRandomRemoveRoomOnFloor(nameToRoom[roomToRemove].roomWayPoint.floor));
		}

		toRemove = new Dictionary<string, int>();
		toAdd = new Dictionary<string, int>();
	}


	private void Spawn(Room room, int amount)
	{
		//Spawn important people here
		for (int i = 0; i < amount; i++)
		{
			
			Spawnpoint currentSpawn = spawns[UnityEngine.Random.Range(0, spawns.Count)];
			int spawnGroupSize = groupWeights[UnityEngine.Random.Range(0, groupWeights.Length)];
			if (spawnGroupSize > 1 && amount - i > spawnGroupSize) //If the actors are spawning in their grouping and the room does not ask for less then the spawningin group size. 
			{
				currentSpawn.spawnActorGroup(spawnGroupSize, room);
				i += (spawnGroupSize - 1);

			}
			else
			{

				Actor a = currentSpawn.spawnActor();
				ActorPath p = currentSpawn.getPathToB(room.setSeatForActor(a));
				a.setPath(p);
				a.goToNextDestination();
			}
		}
	}

	private IEnumerator SpawnSlowly(Room room, int amount)
	{
		for (int i = 0; i < amount; i++)
		{
			Spawnpoint currentSpawn = spawns[UnityEngine.Random.Range(0, spawns.Count)];
			int spawnGroupSize = groupWeights[UnityEngine.Random.Range(0, groupWeights.Length)];
			if (spawnGroupSize > 1 && amount - i > spawnGroupSize) //If the actors are spawning in their grouping and the room does not ask for less then the spawningin group size. 
			{
				currentSpawn.spawnActorGroup(spawnGroupSize, room);
				i += (spawnGroupSize - 1);
			}
			else
			{
				Actor a = currentSpawn.spawnActor();
				ActorPath p = currentSpawn.getPathToB(room.setSeatForActor(a));
				a.setPath(p);
				a.goToNextDestination();
			}

			float avarage = ((float)(spawnGroupSize*updateTime)/amount);
			yield return new WaitForSeconds(UnityEngine.Random.Range((avarage*0.5f), (avarage*1.5f)));
		}
	}





}
