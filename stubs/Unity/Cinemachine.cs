// Stand-in for the Cinemachine camera (Unity.Cinemachine): while active with Follow set, after each frame's updates the
// main camera takes Follow's position and rotation, as the brain places it on a virtual camera locked to its target.
using UnityEngine;

namespace Unity.Cinemachine
{
    public class CinemachineCamera : MonoBehaviour
    {
        public Transform Follow { get; set; }

        void LateUpdate()
        {
            var main = Camera.main;
            if (Follow == null || main == null) return;
            main.transform.position = Follow.position;
            main.transform.rotation = Follow.rotation;
        }
    }
}
