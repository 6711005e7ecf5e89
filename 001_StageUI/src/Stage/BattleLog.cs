/*
 * Shows a stack of battle-log rows. Each HUD battle-log event spawns a row prefab at the top of
 * this container, and each row is destroyed after five seconds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Stage
{
    public class BattleLog : GModel
    {
        private List<BattleLogRow> rows = new List<BattleLogRow>();

        [SerializeField] private BattleLogRow battleLogRowPrefab;

        private void Awake()
        {
            // Children already placed in the scene are hidden, so only spawned rows show.
            foreach (Transform transform in transform)
            {
                transform.gameObject.SetActive(false);
            }

            Eve.HUD.BattleLog.AddListener(this, x =>
            {
                var x2 = Instantiate(battleLogRowPrefab, transform);
                x2.transform.SetAsFirstSibling();
                x2.gameObject.SetActive(true);
                Destroy(x2.gameObject, 5f);
                // actionId 0 fills a join message and 1 fills a kill message. Any other id leaves
                // the row with everything still hidden by its Awake.
                if (x.actionId == 0)
                {
                    x2.SetupWelcomeMsg(x.srcName, x.srcTeam);
                }

                if (x.actionId == 1)
                {
                    x2.SetupKilledMsg(x.srcName, x.dstName, x.srcTeam, x.dstTeam);
                }
              
            });
        }

    }
}
