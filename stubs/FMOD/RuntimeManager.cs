// Stand-in for the FMOD for Unity plug-in (FMODUnity): plays nothing.
using UnityEngine;

namespace FMODUnity
{
    public static class RuntimeManager
    {
        public static void PlayOneShot(string path, Vector3 position = default) { }
    }
}
