/*
 * A ScriptableObject asset of inspector-set colors, prefab templates and tuning values for the
 * HUD. GetTeamColor maps a team to its display color.
 */
using UnityEngine;

namespace Stage
{
    [CreateAssetMenu(fileName = "GameCost", menuName = "AData/Game Costants", order = 0)]
    public class GameConst : ScriptableObject
    {
        public Color redTeamColor;
        public Color bluTeamColor;
        public Color greenTeamColor;


        [Header("Цифры урона")] public Color damageInfoEnemyColor;

        public Color damageInfoSelfColor;
        public Color damageInfoTeamColor;
        public Color damageInfoNeutralColor;
        public Color healInfoColor;

        [Header("HUD")] public Color aimIdleColor;
        public Color aimHasTargetColor;

        [Header("Templates")] public Transform tankTemplate;
        public Transform predictTankModel;

        public XCharController predict_XCharModel;

        /// <summary>
        /// Defaults to 0.5. A field of this name is added to Time.time in SpellSlotView to set the
        /// earliest moment another spell may be sent.
        /// </summary>
        public float spellSlotdUsedCldwn = 0.5f;

        #region getters

        public Color GetTeamColor(eTeam team)
        {
            // Only RED, BLU and GRN map to configured colors. Every other team value, listed or
            // not, falls back to gray, so giving a team its own color needs a case here.
            switch (team)
            {
                case eTeam.ALLY:
                    return Color.gray;
                case eTeam.RED:
                    return redTeamColor;
                case eTeam.BLU:
                    return bluTeamColor;
                case eTeam.GRN:
                    return greenTeamColor;
                case eTeam.LOCAL_PLAYER:
                    return Color.gray;
                case eTeam.ENEMY:
                    return Color.gray;
                case eTeam.FIGHTER:
                    return Color.gray;
                case eTeam.TEAMMATE:
                    return Color.gray;
                case eTeam.SAPEG:
                    return Color.gray;
                default:
                    return Color.gray;
            }
        }

        #endregion
    }
}
