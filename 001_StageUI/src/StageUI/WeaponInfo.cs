/*
 * Weapon info panel holding an ammo gauge prefab; the object hides itself on Awake.
 */
using UnityEngine;

/// <summary>
/// 武器情報
/// </summary>
namespace StageUI
{
    public class WeaponInfo : GModel
    {
        /// <summary>
        /// 残弾ゲージ(Prefab)
        /// </summary>
        [SerializeField]
        AmmoBar m_AmmoBarPrefab;

        void Awake()
        {
            // Awake runs before the first rendered frame, so the panel is not shown at start.
            gameObject.SetActive(false);
        }
    }
}
