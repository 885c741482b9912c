/*
 * Marks a point that bends walking paths toward itself. Callers test a point with isInRange, then
 * shift it with movePoint, and the editor can draw the range.
 */
using UnityEngine;

public class PathInfluencer : MonoBehaviour
{
    public float range;
    public float pullStr;
    public float minPull;
    public bool drawRange;

    private float rangeMag;

    private void Awake()
    {
        // Squared once, so isInRange can compare squared distances without taking a square root.
        rangeMag = range * range;
    }

    public bool isInRange(Vector3 other)
    {
        return rangeMag > Vector3.SqrMagnitude(transform.position - other);
    }

    public Vector3 movePoint(Vector3 other, float randomNumber)
    {
        Vector3 pull = transform.position - other;
        // randomNumber blends from minPull to pullStr: with minPull 0.2, pullStr 0.6 and 0.5 the
        // factor is 0.4, moving the point 40% of the way toward this object.
        float str = (pullStr - minPull) * randomNumber + minPull;
        pull *= str;
        // Vertical pull is dropped, so the shifted point keeps its original height.
        pull.y = 0;

        return pull + other;
    }

    void OnDrawGizmos()
    {
        if (drawRange)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(transform.position, range);
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, range * Mathf.Abs(pullStr));
        }
    }
}
