// Stand-in for the Unity engine: navigation with straight paths and agents that walk them.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public static class NavMesh
    {
        public const int AllAreas = -1;

        // A straight path: the corners are the two ends.
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.corners = new[] { sourcePosition, targetPosition };
            return true;
        }
    }

    public class NavMeshPath
    {
        public Vector3[] corners = new Vector3[0];
    }

    public struct NavMeshQueryFilter
    {
        public int areaMask, agentTypeID;
    }

    // Walks its object along the corners still ahead at speed units per second of game time.
    public class NavMeshAgent : Behaviour
    {
        public int agentTypeID;
        public float radius = 0.5f;
        public float speed = 3.5f;
        internal List<Vector3> ahead = new List<Vector3>();

        public bool hasPath { get { return ahead.Count > 0; } }
        public bool pathPending { get { return false; } }
        public bool isOnNavMesh { get { return enabled && gameObject.activeInHierarchy; } }
        public bool isOnOffMeshLink { get { return false; } }

        public float remainingDistance
        {
            get
            {
                float d = 0;
                Vector3 p = transform.position;
                foreach (var c in ahead) { d += Vector3.Distance(p, c); p = c; }
                return d;
            }
        }

        public void CompleteOffMeshLink() { }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ahead.Clear();
            return true;
        }

        // The first corner is where the path starts; the agent walks on from where it stands.
        public bool SetPath(NavMeshPath path)
        {
            ahead = new List<Vector3>(path.corners);
            if (ahead.Count > 1) ahead.RemoveAt(0);
            return true;
        }

        public bool SetDestination(Vector3 target)
        {
            ahead = new List<Vector3> { target };
            return true;
        }

        internal override void Off() { ahead.Clear(); }

        internal void Move()
        {
            float step = speed * Time.deltaTime;
            while (ahead.Count > 0 && step > 0)
            {
                Vector3 p = transform.position, d = ahead[0] - p;
                float m = d.magnitude;
                Vector3 flat = new Vector3(d.x, 0, d.z);
                if (flat.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(flat);
                if (m > step)
                {
                    transform.position = p + d * (step / m);
                    return;
                }
                transform.position = ahead[0];
                ahead.RemoveAt(0);
                step -= m;
            }
        }
    }
}
