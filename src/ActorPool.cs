using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ActorPool : MonoBehaviour {

    public static ActorPool instance;

    public Actor actorPrefab;
    public int initialPoolSize;

    public Queue<Actor> actors;

    public ActorGroup groupPrefab;
    public int initialGroupPoolSize;

    public Queue<ActorGroup> groups;

    public Transform actorParent;

    private void Start()
    {
        actorParent = GameObject.Find("Actors").transform;
        if (instance == null) { 
             instance = this;
        }

        InitiateQueues();
    }

    /// <summary>
    /// Initiates the queues for the object Pool 
    /// </summary>
    private void InitiateQueues() {

        //First we'll initialize the queues
        this.actors = new Queue<Actor>();
        //We'll initialize the setup actors
        for (int i = 0; i < this.initialPoolSize; i++)
        {
            Actor a = Instantiate(this.actorPrefab, actorParent);
            a.gameObject.SetActive(false);
            this.actors.Enqueue(a);

        }

        this.groups = new Queue<ActorGroup>();
        //We'll initialize the setup groups
        for (int i = 0; i < this.initialGroupPoolSize; i++)
        {
            ActorGroup g = Instantiate(this.groupPrefab, actorParent);
            g.gameObject.SetActive(false);
            this.groups.Enqueue(g);

        }

    }

    
    public Actor instantiateActor(Vector3 position, Quaternion rotation) {
        Actor a = getActorFromPool();

        a.navMeshAgent.Warp(position);
        a.transform.rotation = rotation;
        a.gameObject.SetActive(true); //Sets the actor active, when possible

        return a;
    }

    public ActorGroup instantiateGroup(Vector3 position, Quaternion rotation)
    {
        ActorGroup a = getActorFromGroupPool();

        a.navMeshAgent.Warp(position);
        a.transform.rotation = rotation;
        a.gameObject.SetActive(true);
        return a;
    }

    //Creates or returns an actor to be instantiated
    private Actor getActorFromPool() {
        if (actors.Count == 0)
        {
            Actor a = Instantiate(this.actorPrefab, actorParent);
            a.gameObject.SetActive(false);
            return a;
        }
        else
        {
            return actors.Dequeue();
        }
    }

    private ActorGroup getActorFromGroupPool() {
        if (groups.Count == 0)
        {
            ActorGroup a = Instantiate(this.groupPrefab, actorParent);
            a.gameObject.SetActive(false);
            return a;
        }
        else
        {
            return this.groups.Dequeue();
        }
    }


    public void returnActorToThePool(Actor a) {
        actors.Enqueue(a);
        a.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns a group to the pool and dissolves it all
    /// </summary>
    /// <param name="g">The group to return</param>
    public void returnGroupToThePool(ActorGroup g)
    {
        for (int i = g.actors.Count-1; i >= 0; i--) //Loop through the actors and return them to the pool and dissolve the group
        {
            Actor a = g.actors[i];
            a.transform.parent = GameObject.Find("Actors").transform;
            a.navMeshAgent.enabled = true; //reset any agent options before removing
            returnActorToThePool(a);
        }

        groups.Enqueue(g);
        g.actors.Clear();
        g.gameObject.SetActive(false);

    }
}
