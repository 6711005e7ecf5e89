using UnityEngine;

/// <summary>
/// The sandbox's scratch data folders with a fresh engine: every object of an earlier test ended.
/// </summary>
public abstract class StageSandbox : Sandbox
{
    protected StageSandbox()
    {
        EngineHost.Reset();
    }
}
