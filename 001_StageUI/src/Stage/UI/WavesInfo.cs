/*
 * Shows the remaining-enemy count from HUD wave events as a localized label followed by the
 * number. Counts of 0 and 255 blank the text instead.
 */
using TMPro;
using UnityEngine;

namespace Stage.UI
{
    /// <summary>
    /// Сколько осталось противников
    /// </summary>
    public class WavesInfo : GModel
    {
        [SerializeField] private TMP_Text textXp;

        void Start()
        {
            textXp.text = "";
            Eve.HUD.WavesInfo.AddListener(this, (x) =>
            {
                if (x.enemyCount == 0)
                {
                    textXp.text = "";
                    return;
                }

                if (x.enemyCount == 255)
                {
                    textXp.text = "";
                    return;
                }

                // Example: enemyCount 7 shows the waves_info locale string, a colon and 7.
                textXp.text = string.Format("{0}: {1}", dbc.GetLocale("waves_info"), x.enemyCount);
                textXp.gameObject.SetActive(true);
            });


        }
    }
}
