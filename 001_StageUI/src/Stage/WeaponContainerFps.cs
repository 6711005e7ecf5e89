using UniRx;
using UnityEngine;

namespace Stage
{
    public class WeaponContainerFps : MonoBehaviour, IItemContainer
    {
        [SerializeField] private Transform _recoilPivot;
        [SerializeField] private Animator _anima;
        private UPlayer _unit;

        /// <summary>
        /// Moves the weapon to this container's layer and drives the IdleWalkRun animator parameter
        /// from the unit's movement value.
        /// </summary>
        public void AttachWeapon(UPlayer unit, Items.UItem weapon)
        {
            weapon.gameObject.SetGameLayerRecursive(gameObject.layer);
            _unit = unit;

            // The subscription is not tied to any lifetime, so every call adds another subscriber.
            _unit
                .idleWalkRunValue
                .Subscribe(x => { _anima.SetFloat("IdleWalkRun", x); });
        }

        /// <summary>
        /// 1 restarts the recoil clip on layer 1 from time 0; 2 plays the reload clip; any other
        /// value does nothing.
        /// </summary>
        public void SetState(int val)
        {
            if (val == 1)
            {
                _anima.Play("shot_recoil", 1, 0f);
                return;
            }

            if (val == 2)
            {
                _anima.Play("reload_fps");
                return;
            }
        }
    }
}
