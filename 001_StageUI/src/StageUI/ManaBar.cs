/*
 * Writes the given label and scales the bar's x by a 0..1 fraction, so 0.25 shrinks it to a
 * quarter.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace StageUI
{
    public class ManaBar : MonoBehaviour
    {
        [SerializeField] private RectTransform _bar;
        [SerializeField] private TMP_Text textBarValue;
        public void ChangeValue(float val01, string valText)
        {
            textBarValue.text = valText;
            _bar.localScale = new Vector3(val01, 1, 1);
        }
    }
}
