using UnityEngine;

namespace StageUI
{
    /// <summary>
    /// Фабрика информации
    /// +ХП..
    /// </summary>
    public class FactoryInfoPanel : GModel
    {
        [SerializeField] private ExpInfo expInfoPrefab;
        [SerializeField] private HudUnitInfo unitInfoPrefab;
        [SerializeField] private HudDamageInfo hudDamageInfoPrefab;

        /// <summary>
        /// The caller owns the returned widget; this panel keeps no reference to it.
        /// </summary>
        public HudUnitInfo CreateUnitInfo()
        {
            return Instantiate(unitInfoPrefab, transform);
        }

        /// <summary>
        /// The label is always instantiated, but Init only runs when a player exists.
        /// </summary>
        public void CreateExpirienceInfo(int xpValue)
        {
            var expInfo = Instantiate(expInfoPrefab, transform);
            // With no player there is no position for the label, so it is removed again.
            if (Player.InstRx.Value)
                expInfo.Init(xpValue, Player.InstRx.Value.transform.position);
            else
                Destroy(expInfo.gameObject);
        }

        /// <summary>
        /// Создать информацию об уроне
        /// </summary>
        public void CreateDamageInfo(Vector3 spos, int prevHP, int damage, bool isSelfPlayer, eStatChange stat)
        {
            // Each call creates a new widget under this panel; the prefab's Init receives the
            // values and the panel keeps no reference to it.
            Instantiate(hudDamageInfoPrefab, transform).Init(
                spos: spos,
                prevHP: prevHP,
                damage: damage,
                isSelfPlayer: isSelfPlayer,
                stat: stat);
        }
    }
}
