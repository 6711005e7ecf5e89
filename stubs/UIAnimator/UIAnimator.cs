// Stand-in for the UI Animator plug-in (UIAnimatorCore): keeps its Paused flag, animates nothing.
using UnityEngine;

namespace UIAnimatorCore
{
    public class UIAnimator : MonoBehaviour
    {
        public bool Paused;
    }
}
