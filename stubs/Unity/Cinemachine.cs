// Stand-in for the Cinemachine camera (Unity.Cinemachine): keeps what it follows; moves no camera.
using UnityEngine;

namespace Unity.Cinemachine
{
    public class CinemachineCamera : MonoBehaviour
    {
        public Transform Follow { get; set; }
    }
}
