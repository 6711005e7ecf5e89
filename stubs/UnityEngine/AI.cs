// Stand-in for the engine's navigation (UnityEngine.AI): there is no nav mesh, so sampling and path queries report failure.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public struct NavMeshHit { public Vector3 position { get; set; } }
    public sealed class NavMeshPath { public Vector3[] corners { get; internal set; } = new Vector3[0]; }
    public struct NavMeshBuildSettings { public int agentTypeID { get; set; } }
    public struct NavMeshBuildSource { }
    public sealed class NavMeshData : Object { }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        // The engine's one default agent type.
        public static int GetSettingsCount() => 1;
        public static NavMeshBuildSettings GetSettingsByIndex(int index) => new NavMeshBuildSettings { agentTypeID = 0 };
        public static string GetSettingsNameFromID(int agentTypeID) => agentTypeID == 0 ? "Humanoid" : null;
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask) { hit = default; return false; }
    }

    public static class NavMeshBuilder
    {
        /// <summary>
        /// Ignores all its arguments and returns empty data; Unity bakes the given sources into a
        /// nav mesh within the bounds.
        /// </summary>
        public static NavMeshData BuildNavMeshData(NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds, Vector3 position, Quaternion rotation) => new NavMeshData();
    }

    public sealed class NavMeshAgent : Behaviour
    {
        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) { path.corners = new Vector3[0]; return false; }
    }
}
