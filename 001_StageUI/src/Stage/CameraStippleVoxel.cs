/*
 * Holds two shader references set in the inspector; its Awake does nothing.
 */
using UnityEngine;

namespace Stage
{
    public class CameraStippleVoxel : MonoBehaviour
    {
        [SerializeField] private Shader simpleVoxShader;
        [SerializeField] private Shader stippleVoxShader;

        void Awake()
        {
        }
    }
}
