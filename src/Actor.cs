using UnityEngine;
using UnityEngine.AI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This class is used to controll the actor and his behaviour.
/// </summary>
public class Actor : MonoBehaviour {

    public NavMeshAgent navMeshAgent;
    public bool stopped = false;
    protected ActorPath path;

    private Animator anim;
    private string currentFloor = "Outside";
    protected float minRemainingDist = 0.65f;

    //Start is run before the first frame
    private void Start()
    {

        NavMeshQueryFilter filter = new NavMeshQueryFilter();

        filter.areaMask = NavMesh.AllAreas;
        filter.agentTypeID = navMeshAgent.agentTypeID;
        anim = GetComponent<Animator>();
        if (anim != null) //Animator might be null most of the animations are very simple.
        {
            restartAnimation();
        }

        this.navMeshAgent = GetComponent<NavMeshAgent>();

    }

    //This is called when the actor is disabled.
    void OnDisable()
    {
        StopAllCoroutines();
        this.path = null; //Remove his path for when the actor gets reused from a pool.
    }

    void OnEnable()
    {
        if (anim != null) //Animator might be null most of the animations are very simple.
        {
            restartAnimation();
        }

        if (!navMeshAgent.isOnNavMesh && !navMeshAgent.enabled)
        {
            navMeshAgent.enabled = false;
            navMeshAgent.enabled = true;
        }
    }


    //This coroutine is used To await the agent is on his desired locations
    IEnumerator DeterminePath()
    {
        bool reached = false;
        do
        {

            //If the agent failed somewhere to get onto the NavMesh, this is very important because it ensures it is still on the NavMesh for the next steps
            if (!navMeshAgent.isOnNavMesh && !navMeshAgent.enabled)
            {
                this.navMeshAgent.enabled = false;
                this.navMeshAgent.enabled = true;
            }

            if (navMeshAgent.isOnOffMeshLink)
                navMeshAgent.CompleteOffMeshLink();


            //Controlling if the agent is not moving, and if it isn't it gets a new SetDestination so the agent stops standing still, because it doesn't exactly reach the destination
            if (!navMeshAgent.hasPath)
                navMeshAgent.SetDestination(path.movingTowards.getPos());

            yield return new WaitForSeconds((Random.Range(10, 20))/ 100f); //every short interval calculate the reachedness of the destination


            if (navMeshAgent.isOnNavMesh && !navMeshAgent.pathPending)
                reached = navMeshAgent.remainingDistance < minRemainingDist;
            else
                reached = false;
        } while (!reached); //if the destination has not been reached, continue the loop

        
        path.movingTowards.onReached(this); //If it's reached activate all his reached functions
        yield break;
    }

    public void setPath(ActorPath path)
    {
        this.path = path;
    }

    /// <summary>
    /// Updates the path of this Actor
    /// </summary>
    public void updatePath() {
        path.getNextPathStep(); //This gets a new path, and becomes the next destination.

        NavMeshPath np = path.getCurrentPath();

        //After getting a new path controll if the actor is capable of moving using it
        if (navMeshAgent.enabled)
        {
            if (!navMeshAgent.isOnNavMesh) //Safety mesure
            {
                this.navMeshAgent.enabled = false;
                this.navMeshAgent.enabled = true;
            }
            if (np != null)
            {
                this.navMeshAgent.SetPath(np);
            }
            else if(np == null)
            {
                path.movingTowards = RoomManager.instance.GetRandomRemoveRoomOnFloor(path.lastLocation.floor);
                this.navMeshAgent.SetDestination(path.movingTowards.transform.position);
            }
        }

    }


    /// <summary>
    /// Updates the path (unless it is already updated) and start determining when the location is met.
    /// </summary>
    /// <param name="isPathUpdated">If the path has already been updated</param>
    public virtual void goToNextDestination(bool isPathUpdated = false)
    {
        if (!isPathUpdated)
        {
            updatePath();
        }
        startDeterminePath();
    }

    /// <summary>
    /// Starts the path determining coroutine
    /// </summary>
    public void startDeterminePath()
    {
        if (!gameObject.activeInHierarchy)
        {
            Debug.DrawLine(transform.position, transform.position + new Vector3(0,10,0), Color.red, 10);
        }

        StartCoroutine("DeterminePath");
    }


    /// <summary>
    /// Changes the action layer to the layer with the given name, it renames all children as well.
    /// </summary>
    /// <param name="layerName">The name of the layer to change to.</param>
    public void changeLayer(string layerName) {
        if (currentFloor == layerName)
            return;
        currentFloor = layerName;
        
        renameObjectLayers();
    }

    /// <summary>
    /// Switches between the first floor and second floor layer
    /// </summary>
    public void changeLayer()
    {
        if (currentFloor != "SecondFloor")
        {
            this.currentFloor = "SecondFloor";
        }
        else {
            this.currentFloor = "FirstFloor";
        }

        renameObjectLayers();
    }


    /// <summary>
    /// Renames the current object and the children
    /// </summary>
    private void renameObjectLayers()
    { 
        int layer = LayerMask.NameToLayer(currentFloor);
        if (this.gameObject.layer != layer)
        {
            this.gameObject.layer = layer;
            RecursivelyChangeObjectsLayer(this.transform, layer);
        }
    }


    /// <summary>
    /// Rename all the children of the object recursive
    /// </summary>
    /// <param name="parent">The parent to start from</param>
    /// <param name="layer">The layer to apply</param>
    private void RecursivelyChangeObjectsLayer(Transform parent, int layer)
    {
        if (parent.childCount != 0)
        {
            foreach (Transform child in parent.transform) //For all the children in parent
            {
                child.gameObject.layer = layer;
                RecursivelyChangeObjectsLayer(child, layer);
            }
        }

    }

    /// <summary>
    /// Restarts the animation at a new time position
    /// </summary>
    public void restartAnimation()
    {
        anim.SetFloat("NonSyncro", Random.Range(0.5f, 0.95f)); //this gets a different value between 0.5 and 0.95, to make sure all of the actors don't move at the same time.
    }

    /// <summary>
    /// Gets the actors destination
    /// </summary>
    /// <returns>The destination</returns>
    public Transform GetDestination()
    {
        return this.path.movingTowards.transform;
    }
    /// <summary>
    /// Gets the actors path
    /// </summary>
    /// <returns>Path</returns>
    public ActorPath getPath() {
        return this.path;
    }

    

}
