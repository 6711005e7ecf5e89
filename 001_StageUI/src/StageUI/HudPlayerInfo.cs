/*
 * Player HUD panel fed by Player.InstRx. Each non-null unit goes to Init, which registers field
 * listeners that refresh the health bar, mana bar and coin text, then draws the current values
 * once. Health and mana show as fractions of their maxima with "value / max" text. Level, crown
 * and name are set through their own public methods.
 */
using System;
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace StageUI
{
    public class HudPlayerInfo : GModel
    {
        [SerializeField] private HealthBar healthBarInfo;
        [SerializeField] private ManaBar manaBarInfo;

        [SerializeField] private Transform weaponContainer;
        [SerializeField] private Image crownImage;
        [SerializeField] private TMP_Text textUnitName;
        [SerializeField] private TMP_Text textLevelValue;
        [SerializeField] private TMP_Text textCoinAmount;

        [SerializeField] private Transform levelPanel;


        private UUnit _unit = null;

        private float visTime = 0;

        private CanvasGroup canvas;


        /// <summary>
        /// Alpha goes to 0 and back to 1 inside Awake, so the panel starts visible; AddTo(this)
        /// disposes the subscription when this component's GameObject is destroyed.
        /// </summary>
        void Awake()
        {
            canvas = GetComponent<CanvasGroup>();

            RegisterWeaponHUD(null);

            canvas.alpha = 0;

            textUnitName.text = "Nova Ranger";

            canvas.alpha = 1;

            Player.InstRx
                .Where(x => x != null)
                .Subscribe(Init)
                .AddTo(this);
        }

        /// <summary>
        /// A null unit is stored and ignored; listeners are registered with this component as their
        /// owner.
        /// </summary>
        public void Init(UUnit unit)
        {
            _unit = unit;
            if (_unit == null)
            {
                return;
            }

            _unit.AddFieldListener(eUnitField.HEALTH, this, () =>
            {
                // The current health is passed as the previous value too; HealthBar uses that
                // argument only to detect the both-zero case.
                HealthHandler(_unit.uds.Health);
            });
            _unit.AddFieldListener(eUnitField.MANA, this, () =>
            {
                ManaHandler(_unit.uds.Mana);
            });
            _unit.AddFieldListener(ePlayerField.COIN_AMOUNT, this, () =>
            {
                textCoinAmount.text = _unit.dto.GetUInt(ePlayerField.COIN_AMOUNT).ToString();
            });

            textCoinAmount.text = _unit.dto.GetUInt(ePlayerField.COIN_AMOUNT).ToString();


            HealthHandler(_unit.uds.Health);
            ManaHandler(_unit.uds.Mana);
        }

        public void RegisterWeaponHUD(Transform wpnHUD)
        {
        }

        void OnDestroy()
        {
            if (_unit)
            {
                _unit = null;
            }
        }

        public void SetVisibleHealthInfo(bool isVisible)
        {
            healthBarInfo.gameObject.SetActive(isVisible);
        }

        /// <summary>
        /// Level 0 hides the panel; any other level shows it and punches the number's scale by 3
        /// for 0.2 s with 10 vibrations, then resets it to one.
        /// </summary>
        public void SetLevel(int level)
        {
            if (level == 0)
            {
                levelPanel.gameObject.SetActive(false);
                return;
            }

            levelPanel.gameObject.SetActive(true);
            textLevelValue.text = level.ToString();


            textLevelValue.transform
                .DOPunchScale(Vector3.one * 3f, 0.2f, 10, 1)
                .OnComplete(() => { textLevelValue.transform.localScale = Vector3.one; });
        }

        void HpTest()
        {
            if (_unit.uds.Health == 0)
            {
                manaBarInfo.gameObject.SetActive(false);
                healthBarInfo.SetKilled();
            }
        }

        public void SetUnitName(string unitName)
        {
            if (unitName == "")
                return;

            // Keeps only the text before the first '#', so "Ranger#42" shows "Ranger"; an empty
            // name leaves the label unchanged.
            textUnitName.text = unitName.Split('#')[0];
            textUnitName.gameObject.SetActive(true);
        }

        public void LevelHandler(int level)
        {
            SetLevel(level);
        }

        void TeamHandler(eTeam team)
        {
            healthBarInfo.SetTeam(team);
        }

        void StaminaHandler(int prevVal)
        {
        }

        /// <summary>
        /// A ManaMax of 0 or less leaves the bar untouched; 30 of 120 gives a 0.25-wide bar
        /// labelled "30 / 120".
        /// </summary>
        void ManaHandler(int prevVal)
        {
            if (_unit.uds.ManaMax > 0)
            {
                manaBarInfo.ChangeValue(Mathf.Clamp01((float)_unit.uds.Mana / _unit.uds.ManaMax),
                    $"{_unit.uds.Mana} / {_unit.uds.ManaMax}");
            }
        }

        /// <summary>
        /// Without a positive maximum, the bar and text are cleared instead of dividing by that
        /// maximum.
        /// </summary>
        void HealthHandler(int prevHealthValue)
        {
            if (_unit.uds.HealthMax > 0)
            {
                float prevValue01 = Mathf.Clamp01((float)prevHealthValue / _unit.uds.HealthMax);
                float curValue01 = Mathf.Clamp01((float)_unit.uds.Health / _unit.uds.HealthMax);
                healthBarInfo.ChangeValue(prevValue01, curValue01,
                    $"{_unit.uds.Health} / {_unit.uds.HealthMax}");
            }
            else
            {
                healthBarInfo.ChangeValue(0, 0, "");
            }
        }


        public void ShowInfo(float visibleTime)
        {
            visTime = Time.time + visibleTime;
            gameObject.SetActive(true);
            canvas.alpha = 1;
        }

        /// <summary>
        /// Showing grows the crown from 0.01 to 1 over one second with an elastic ease; hiding
        /// shrinks it over one second and deactivates it when the tween completes.
        /// </summary>
        public void CrownActive(bool isActive)
        {
            if (isActive)
            {
                crownImage.gameObject.SetActive(true);
                crownImage.transform.localScale = Vector3.one * 0.01f;
                crownImage.transform
                    .DOScale(1, 1)
                    .SetEase(Ease.OutElastic);
            }
            else
            {
                crownImage.transform
                    .DOScale(0.01f, 1)
                    .OnComplete(() => { crownImage.gameObject.SetActive(false); });
            }
        }
    }
}
