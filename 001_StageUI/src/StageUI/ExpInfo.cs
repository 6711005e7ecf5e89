/*
 * Shows a floating +XP label that rises from a world position and follows it on screen, then
 * removes itself after one second.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace StageUI
{
    public class ExpInfo : GModel
    {
        public void Init(int xpValue, Vector3 pos)
        {
            textXp.text = $"+{xpValue}";
            m_CurrPos = pos;

            // The one-second lifetime matches the one-second alpha fade started here, so the label
            // is gone when fully transparent.
            textXp.CrossFadeAlpha(0f, 1f, true);
            MTask.Run(this, 1f, () => { Destroy(gameObject); });
        }

        private void Update()
        {
            // The point rises in world space at upSpeed units per second and is reprojected
            // through Camera.main every frame, so the label follows camera motion. With upSpeed 2
            // it rises 2 units over its one-second life.
            m_CurrPos += Vector3.up * upSpeed * Time.deltaTime;
            var screenPos = Camera.main.WorldToScreenPoint(m_CurrPos);
            transform.position = new Vector3(screenPos.x, screenPos.y, 0f);

            transform.DOScale(1.25f, 0.5f).SetEase(Ease.InOutElastic);
        }

        #region u_fields

        [SerializeField] TMP_Text textXp;
        [SerializeField] float upSpeed;

        #endregion

        #region i_logic

        private Vector3 m_CurrPos;

        #endregion
    }
}
