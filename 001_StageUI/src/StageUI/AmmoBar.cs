/*
 * Component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace StageUI
{
    public class AmmoBar : MonoBehaviour
    {
    }
}
