/*
 * Draws one scoreboard row: the name text on a dark background that is lighter for the local
 * player, the team color, a crown icon and a killed state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace StageUI
{
    public class LadderPlayerRow : GModel
    {
        [SerializeField] private Text txtPlayerName;
        [SerializeField] private Image playerNameBack;
        [SerializeField] private Transform imgCrown;
        [SerializeField] private Transform imgDie;
        [SerializeField] private Image teamColor;

        public void SetTeamColor(eTeam team)
        {
            teamColor.color = G.gameConst.GetTeamColor(team);
        }

        public void SetPlayerName(string playerName, bool isSelfPlayer)
        {
            txtPlayerName.text = playerName;
            // Multiplying a Color by a float scales alpha too, so white * 0.4 gives (0.4, 0.4,
            // 0.4, 0.4). Alpha is then reset to 1 to get an opaque gray.
            var back = Color.white * (isSelfPlayer ? 0.4f : 0.2f);
            back.a = 1f;
            playerNameBack.color = back;
        }

        public void VisibleCrownIco(bool isVisible)
        {
            imgCrown.gameObject.SetActive(isVisible);
        }

        public void VisibleDieIco(bool isVisible)
        {
            imgDie.gameObject.SetActive(isVisible);
            // A killed player gets the die icon and black name text; a living one gets white text.
            txtPlayerName.color = isVisible ? Color.black : Color.white;
        }
    }
}
