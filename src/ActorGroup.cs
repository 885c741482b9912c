using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;
public class ActorGroup : Actor{

    public int maxSize;
    public List<Actor> actors;
    public float distFromCentre;
    public float maxAngleBetweenTwoActors;
    public float lookAtDistFromCentre;


    /// <summary>
    /// Adds an actor to the group
    /// </summary>
    /// <param name="a">The actor to add</param>
    public bool addActor(Actor a) {
        if (maxSize == actors.Count || this == null)
            return false;    
        actors.Add(a);
        a.navMeshAgent.enabled = false;
        a.transform.parent = this.transform;
        if (actors.Count != 1) {
            updateInGroupActorLocations(); //Second and later children's positioning
        } 

        return true;
    }

    //This is called when the actor is disabled.
    void OnDisable()
    {
        StopAllCoroutines();
        this.path = null; //Remove his path for when the actor gets reused from a pool.
        actors.Clear();
    }

    private void updateInGroupActorLocations()
    {
        if (actors.Count < 2)
            return;
        int actorCount = actors.Count;
        minRemainingDist = (1 + (0.15f * (actorCount - 1)));
        float tempDistFromCentre = distFromCentre + ((actorCount-2) * 0.1f);
        float tempMaxAngleBetween = maxAngleBetweenTwoActors - ((actorCount-2) * 10);
        float tempLookAtDistFromCentre = lookAtDistFromCentre - ((actorCount - 2) * 0.1f);
        float seperationAngle = tempMaxAngleBetween / (actorCount - 1);

        Vector3 lookAt = transform.forward * tempLookAtDistFromCentre + transform.position;

        GetComponent<NavMeshAgent>().radius = (0.5f + ((actorCount-2) * 0.15f));


        for (int i = 0; i < actors.Count; i++)
        {
            Actor curA = actors[i];
            curA.transform.localPosition = ((((Quaternion.Euler(0, 180 - (tempMaxAngleBetween / 2) + seperationAngle * i, 0))) * (transform.forward)) * tempDistFromCentre);
            curA.transform.LookAt(lookAt);
        }
    }

    public bool removeActor(Actor a, bool sendLastToDeterminePath = false, bool removeLast = true) {
        bool removed = actors.Remove(a);

        if (!removed)
            return false;
        if (!a.gameObject.activeInHierarchy)
        {
            a.gameObject.SetActive(true);
        }
        a.navMeshAgent.enabled = true;
        a.transform.parent = ActorPool.instance.actorParent;


        if (this.actors.Count == 1 && removeLast)
        {
            removeActor(this.actors[0], sendLastToDeterminePath, true);
        }
        else if (this.actors.Count == 0)
        {
            if (sendLastToDeterminePath) {
                a.startDeterminePath();
            }

            ActorPool.instance.returnGroupToThePool(this);
        }
        else
        {
            updateInGroupActorLocations();
        }
        return true;
    }

    //This might have an issue where i'm trying to access a final state in this.actors. What if it's empty?
    public List<Actor> dissolve(bool startToDeterminePath = false)
    {
        if (actors.Count == 0)
            return null;

        List<Actor> dissolved = new List<Actor>();
        for (int i = actors.Count; i > 0; i--)
        {
            Actor a = actors[i-1];
            this.removeActor(a, false, false);
            dissolved.Add(a);
            if (startToDeterminePath) {
                a.startDeterminePath();
            }
        }
        actors.Clear();
        return dissolved;
    }
    public override void goToNextDestination(bool isPathUpdated = false)
    {
        if (!isPathUpdated)
        {
            updateActorPaths(); //First apply their paths in order to get their current destination for the ActorPath
        }


        for (int i = actors.Count - 1; i > 0; i--) //For all actors, starting at the last one
        {
            Actor a = actors[i];
            if (!actors[0].getPath().hasTheSameDestination(a.getPath())) //If the their path is different then the first one
            {
                removeActor(a, true, false); //Remove them from the group
                a.startDeterminePath(); //And continue seperately
            }
        }

        if (actors.Count == 1) //If after this the group is reduced to one, make this actor head to his destination and than fully remove the group
        {
            Actor a = actors[0];
            removeActor(a, false, false);
            a.startDeterminePath();
            return;
        }
        else if (actors.Count == 0) {
            if (this != null)
                ActorPool.instance.returnGroupToThePool(this);
            return; //No point when the there is no actors left in the group.
        }


        //Set the path and actually start walking
        path = actors[0].getPath(); //First one 'leads the way', as the actor grouping class isn't shortest path aware

        NavMeshPath np = path.getCurrentGroupPath(); //get the current path.
        if (np == null) //if the path hasn't been calculated yet, we want to seperate
        {
            dissolve(true);
            return;
        }
        this.navMeshAgent.SetPath(np);
        startDeterminePath();
    }


    public void updateActorPaths() {
        for (int i = 0; i < actors.Count; i++) //Update the paths
        {
            actors[i].updatePath();
        }   
    }

    public bool isFull() {
        return actors.Count == maxSize;
    }
}
