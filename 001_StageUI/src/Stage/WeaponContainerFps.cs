/*
 * Hosts a first-person weapon. Attaching puts the weapon on the container's layer and feeds the
 * unit's idle/walk/run value into the animator, and SetState plays one-shot weapon animations.
 */
using UniRx;
using UnityEngine;

namespace Stage
{
    public class WeaponContainerFps : MonoBehaviour, IItemContainer
    {
        [SerializeField] private Transform _recoilPivot;
        [SerializeField] private Animator _anima;
        private UPlayer _unit;
        private System.IDisposable _idleWalkRunSub;

        public void AttachWeapon(UPlayer unit, Items.UItem weapon)
        {
            weapon.gameObject.SetGameLayerRecursive(gameObject.layer);
            _unit = unit;

            // A new call replaces the previous subscription, and destroying the container ends it.
            _idleWalkRunSub?.Dispose();
            _idleWalkRunSub = _unit
                .idleWalkRunValue
                .Subscribe(x => { _anima.SetFloat("IdleWalkRun", x); })
                .AddTo(this);
        }

        public void SetState(int val)
        {
            // 1 restarts shot_recoil on animator layer 1 from its beginning on every call, 2 plays
            // reload_fps, and other values do nothing.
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
