/*
 * Renders one battle-log entry. On wake it hides all texts and icons and slides in from the right.
 * A single Setup call then fills in names, team colors and the matching icon.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Stage
{
    public class BattleLogRow : GModel
    {
        [SerializeField] private Transform slideContainer;

        [SerializeField] private Text txtSrcName;
        [SerializeField] private Text txtDstName;

        [SerializeField] private Transform iconKill;
        [SerializeField] private Transform iconEnter;
        [SerializeField] private Transform iconExit;


        public static BattleLogRow inst;

        private void Awake()
        {
            // Everything starts hidden, so each Setup method only has to enable what its message
            // needs.
            txtSrcName.gameObject.SetActive(false);
            txtDstName.gameObject.SetActive(false);
            iconKill.gameObject.SetActive(false);
            iconEnter.gameObject.SetActive(false);
            iconExit.gameObject.SetActive(false);

            // Shifts the row 800 units right, then tweens local X to 0 over 0.25 s, snapping to
            // whole values. The row ends at X 0 whatever X its prefab had.
            slideContainer.localPosition += new Vector3(800f, 0f, 0f);
            slideContainer.DOLocalMoveX(0f, 0.25f, true).SetEase(Ease.InOutCubic);
        }

        public void SetupKilledMsg(string srcName, string dstName, eTeam srcTeam, eTeam dstTeam)
        {
            txtSrcName.text = srcName;
            txtDstName.text = dstName;

            // Any team other than RED gets the blue color.
            txtSrcName.color = srcTeam == eTeam.RED ? gameConst.redTeamColor : gameConst.bluTeamColor;
            txtDstName.color = dstTeam == eTeam.RED ? gameConst.redTeamColor : gameConst.bluTeamColor;
            txtSrcName.gameObject.SetActive(true);
            txtDstName.gameObject.SetActive(true);
            iconKill.gameObject.SetActive(true);
        }

        public void SetupWelcomeMsg(string srcName, eTeam srcTeam)
        {
            txtSrcName.text = srcName;
            // Same color rule as the kill message: RED gets red, and every other team gets blue.
            txtSrcName.color = srcTeam == eTeam.RED ? gameConst.redTeamColor : gameConst.bluTeamColor;

            txtSrcName.gameObject.SetActive(true);
            iconEnter.gameObject.SetActive(true);
        }
    }
}
