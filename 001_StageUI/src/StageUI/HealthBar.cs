/*
 * Shows health as two bars scaled along x. The front bar jumps to the new value at once. The back
 * bar follows with a 0.15-second DOTween scale after a 0.3-second delay, so a drop leaves a short
 * trail. SetKilled swaps the value text for the skull icon.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace StageUI
{
    public class HealthBar : GModel
    {
        [SerializeField] private RectTransform _bar = null;
        [SerializeField] private RectTransform _barPrev = null;
        [SerializeField] private TMP_Text textHpValue = null;
        [SerializeField] private RectTransform imgSkull = null;


        Tween prevBarScale = null;

        void Awake()
        {
            imgSkull.gameObject.SetActive(false);
            _barPrev.localScale = new Vector3(1, 1, 1);
        }

        public void SetTeam(eTeam team)
        {
        }

        void OnDestroy()
        {
        }

        public void ChangeValue(float prevValue01, float currValue01, string hp_text)
        {
            // Completes the previous trail tween immediately, so a new change starts from that
            // tween's end value.
            prevBarScale.Kill(true);

            if (prevValue01 == currValue01 && currValue01 == 0)
            {
                _bar.localScale = new Vector3(0, 1, 1);
            }
            else
            {
                _bar.localScale = new Vector3(currValue01, 1, 1);
                prevBarScale = _barPrev.DOScaleX(currValue01, 0.15f)
                          .SetDelay(0.30f);
            }

            textHpValue.text = hp_text;
        }

        public void SetKilled()
        {
            textHpValue.gameObject.SetActive(false);
            imgSkull.gameObject.SetActive(true);
        }
    }
}
