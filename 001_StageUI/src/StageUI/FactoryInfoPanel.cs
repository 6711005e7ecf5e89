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
        /// The label is made only when a player exists, since Init needs its position.
        /// </summary>
        public void CreateExpirienceInfo(int xpValue)
        {
            if (!Player.InstRx.Value)
                return;
            var expInfo = Instantiate(expInfoPrefab, transform);
            expInfo.Init(xpValue, Player.InstRx.Value.transform.position);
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
