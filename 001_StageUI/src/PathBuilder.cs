/*
 * Builds a NavMesh for the Humanoid agent type on this object's NavMeshSurface through a deferred
 * call after Start. It then rebuilds the mesh asynchronously whenever needRebuild is set. The
 * static rebuildDone flag is shared by every PathBuilder, so at most one rebuild coroutine runs at
 * a time across them. Each instance's _rebuilding flag marks that it owns the current rebuild.
 * Context-menu commands clear the voxel container and run a synchronous build.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using Unity.AI.Navigation;
using UnityEngine.AI;

public class PathBuilder : MonoBehaviour
{
    /// <summary>
    /// Being static, this flag is true only while no PathBuilder has a rebuild in flight.
    /// </summary>
    private static bool rebuildDone { get; set; } = true;

    public bool needRebuild = false;
    private bool _rebuilding;

    [SerializeField] private bool editorViewPathVoxels = false;
    [SerializeField] private Transform voxPrefab;
    [SerializeField] private Transform voxContainer;
    
    private NavMeshSurface _surface;

    const int PATH_VOX = 3;

    #region INIT

    void Start()
    {
        _surface = GetComponent<NavMeshSurface>();
        
        // If no agent settings are named Humanoid, -1 is assigned as the agent type.
        var id = GetNavMeshAgentID("Humanoid");
        _surface.agentTypeID = id;
       
        MTask.Run(this, 0.1f, ()=>
        {
            _surface.BuildNavMesh();
        });
        // This is cleared at once, so a rebuild requested before Start is dropped in favour of the
        // deferred first build.
        needRebuild = false;
    }

    [ContextMenu("CLEAR")]
    private void VoxClear()
    {
        // The children are copied to a list first, so destroying them does not change the
        // hierarchy while it is being enumerated.
        List<Transform> list = new List<Transform>();
        foreach (Transform ch in voxContainer)
        {
            list.Add(ch);
        }

        foreach (Transform ch in list)
        {
            DestroyImmediate(ch.gameObject);
        }
    }

    [ContextMenu("BUILD PATH")]
    public void __VoxBuildAndSave()
    {
        Debug.Log("................ __VoxBuildAndSave");
        _surface = GetComponent<NavMeshSurface>();
        var id = GetNavMeshAgentID("Humanoid");
        _surface.agentTypeID = id;
        _surface.BuildNavMesh();
    }

    /// <summary>
    /// Writes five values in order: two header ints, 255 and 1, then xsize and zsize as 4-byte
    /// ints, then the raw bytes. The bytes carry no length prefix, so a reader must know their
    /// count from what precedes them.
    /// </summary>
    private void SavePathVox(int xsize, int zsize, byte[] vox, string fpname)
    {
        using (BinaryWriter bw = new BinaryWriter(
            File.Open(FilesTool.BuildPath2Config(fpname), FileMode.Create)))
        {
            bw.Write(255);
            bw.Write(1);

            bw.Write(xsize);
            bw.Write(zsize);
            bw.Write(vox);
        }

        Debug.Log($"PATH_BUILDER> voxels was saved [{xsize}, {zsize}]: " + FilesTool.BuildPath2Config(fpname));
    }

    /// <summary>
    /// Scans the NavMesh build settings for the agent type whose name matches, and returns -1 when
    /// none does.
    /// </summary>
    int GetNavMeshAgentID(string name)
    {
        for (int i = 0; i < NavMesh.GetSettingsCount(); i++)
        {
            NavMeshBuildSettings buildSettings = NavMesh.GetSettingsByIndex(i);
            if (name == NavMesh.GetSettingsNameFromID(buildSettings.agentTypeID))
            {
                return buildSettings.agentTypeID;
            }
        }

        return -1;
    }

    string BuildName(string fname)
    {
        throw new System.Exception("not released");
    }

    /// <summary>
    /// Removes the current data and starts from a blank NavMeshData. UpdateNavMesh then fills it
    /// asynchronously from the surface's own sources. When that finishes, the new data is installed
    /// and the shared flag is released.
    /// </summary>
    IEnumerator BuildNavmesh(NavMeshSurface surface)
    {
        surface.RemoveData();
        NavMeshData data = InitializeBakeData(surface);
        var async = surface.UpdateNavMesh(data);
        yield return async;
        surface.navMeshData = data;
        surface.AddData();
        rebuildDone = true;
        _rebuilding = false;
    }

    /// <summary>
    /// An empty source list and default bounds give a blank data object at the surface's pose,
    /// which UpdateNavMesh fills later.
    /// </summary>
    static NavMeshData InitializeBakeData(NavMeshSurface surface)
    {
        var sources = new List<NavMeshBuildSource>();
        return NavMeshBuilder.BuildNavMeshData(
            surface.GetBuildSettings(),
            sources,
            new Bounds(),
            surface.transform.position,
            surface.transform.rotation);
    }

    #endregion

    void Update()
    {
        // A request waits while any PathBuilder is rebuilding, and stays set until a rebuild can
        // start.
        if (rebuildDone && needRebuild)
        {
            rebuildDone = false;
            _rebuilding = true;
            StartCoroutine(BuildNavmesh(_surface));
            needRebuild = false;
        }
    }

    void OnDisable()
    {
        // A rebuild cut short with this builder frees the shared flag and runs again once it is
        // enabled.
        if (_rebuilding)
        {
            _rebuilding = false;
            rebuildDone = true;
            needRebuild = true;
        }
    }
}
