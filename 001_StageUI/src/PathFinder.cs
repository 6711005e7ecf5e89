/*
 * Serves as a global path query, with Awake storing the latest instance in inst. FindPath moves
 * this object's NavMeshAgent to the source point and asks it for a path to the destination, first
 * snapped onto the NavMesh. FindPath returns null when no NavMesh point lies within 0.2 units of
 * the destination or no path is found.
 */
using UnityEngine;
using UnityEngine.AI;

public class PathFinder : MonoBehaviour
{

    #region INIT

    public static PathFinder inst;
    private NavMeshAgent agent;
    [SerializeField]
    private Transform dstPoint;


    NavMeshPath path;

    void Awake()
    {
        inst = this;
        agent = GetComponent<NavMeshAgent>();

    }

    public NavMeshPath FindPath(Vector3 src, Vector3 dst)
    {

        // The agent is disabled before the teleport and re-enabled afterwards, so it is placed
        // again at src before CalculatePath runs.
        agent.enabled = false;
        agent.transform.position = src;
        agent.enabled = true;

            path = new NavMeshPath();

            NavMeshHit _hit;

            if (NavMesh.SamplePosition(dst, out _hit, 0.2f, NavMesh.AllAreas))
            {

                if (!agent.CalculatePath(_hit.position, path))
                {
                    path = null;
                }
            }
            else
            {
                Debug.LogWarning("PathFinder.FindPath> dst point is not navmesh. " + dst);
                path = null;
            }

        return path;
    }

    /// <summary>
    /// Recomputes the path to dstPoint when one is set, and otherwise reuses the last FindPath
    /// result. It then draws a line between each pair of consecutive corners.
    /// </summary>
    void __OnDrawGizmos()
    {
        if (!agent)
        {
            return;
        }

        if (dstPoint)
        {
            path = new NavMeshPath();
            if (!agent.CalculatePath(dstPoint.position, path))
            {
                path = null;
            }
        }

        if (path != null)
        {
            for (int i = 0; i < path.corners.Length - 1; i++)
                Gizmos.DrawLine(path.corners[i],
                    path.corners[i + 1]);
        }
    }

    #endregion
}
