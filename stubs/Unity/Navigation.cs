// Stand-in for the engine's NavMeshSurface (Unity.AI.Navigation): builds hold no mesh; the update finishes at once.
using UnityEngine;
using UnityEngine.AI;

namespace Unity.AI.Navigation
{
    public class NavMeshSurface : MonoBehaviour
    {
        [SerializeField] int m_AgentTypeID;
        public int agentTypeID { get => m_AgentTypeID; set => m_AgentTypeID = value; }
        public NavMeshData navMeshData { get; set; }
        public NavMeshBuildSettings GetBuildSettings() => NavMesh.GetSettingsByIndex(0);
        public void BuildNavMesh() => navMeshData = new NavMeshData();
        public AsyncOperation UpdateNavMesh(NavMeshData data) => new AsyncOperation();
        public void AddData() { }
        public void RemoveData() { }
    }
}
