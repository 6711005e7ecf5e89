/*
 * Floating per-unit panel that starts hidden and tracks its unit's health and mana through field
 * listeners. Unless it is marked as the player's own, it places itself above the unit's head each
 * time _SetPos runs from OnEnable or OnGUI. ShowInfo opens a visibility window that fades in its
 * last half second, and the panel deactivates when the window ends. SetAsPlayer shows both bars at
 * full opacity and skips the fading and placement.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace StageUI
{
    public class HudUnitInfo : MonoBehaviour
    {
        [SerializeField] private HealthBar healthBarInfo;
        [SerializeField] private ManaBar manaBarInfo;
        [SerializeField] private Image crownImage;
        [SerializeField] private TMP_Text textUnitName;
        [SerializeField] private TMP_Text textLevelValue;
        [SerializeField] private Transform levelPanel;

        private UUnit _unit = null;

        private float visTime = 0;


        private bool isSelfPlayer = false;

        private CanvasGroup canvas;

        /// <summary>
        /// Everything starts hidden and transparent; nothing shows until ShowInfo or SetAsPlayer is
        /// called.
        /// </summary>
        void Awake()
        {
            canvas = GetComponent<CanvasGroup>();

            healthBarInfo.gameObject.SetActive(false);
            manaBarInfo.gameObject.SetActive(false);
            levelPanel.gameObject.SetActive(false);

            canvas.alpha = 0;

            textUnitName.text = "";
            textUnitName.gameObject.SetActive(false);
        }

        void OnEnable()
        {
            _SetPos();
        }

        /// <summary>
        /// Unity calls OnGUI at least once per frame while the component is active, so placement
        /// follows the camera every frame.
        /// </summary>
        void OnGUI()
        {
            _SetPos();
        }

        /// <summary>
        /// The unit must not be null, because it is dereferenced at once; the texts here show only
        /// the current amount, without the maximum.
        /// </summary>
        public void Init(UUnit unit)
        {
            _unit = unit;
            _unit.AddFieldListener(eUnitField.HEALTH, this, () =>
            {
                HealthHandler(_unit.uds.Health);
            });
            _unit.AddFieldListener(eUnitField.MANA, this, () =>
            {
                ManaHandler(_unit.uds.Mana);
            });

            HealthHandler(_unit.uds.Health);

            ManaHandler(_unit.uds.Mana);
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


        public void SetLevel(int level)
        {
            if (level == 0)
            {
                levelPanel.gameObject.SetActive(false);
                return;
            }

            levelPanel.gameObject.SetActive(true);
            textLevelValue.text =  level.ToString();


            textLevelValue.transform
                .DOPunchScale(Vector3.one * 3f, 0.2f, 10, 1)
                .OnComplete(() => { textLevelValue.transform.localScale = Vector3.one; });
        }

        public void SetAsPlayer()
        {
            isSelfPlayer = true;
            
            canvas.alpha = 1;
            
            healthBarInfo.gameObject.SetActive(true);
            manaBarInfo.gameObject.SetActive(true);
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

        void ManaHandler(int prevVal)
        {
            if (_unit.uds.ManaMax > 0)
            {
                manaBarInfo.ChangeValue(Mathf.Clamp01((float)_unit.uds.Mana / _unit.uds.ManaMax),
                    _unit.uds.Mana.ToString());
            }
        }

        void HealthHandler(int prevHealthValue)
        {
            if (_unit.uds.HealthMax > 0)
            {
                float prevValue01 = Mathf.Clamp01((float)prevHealthValue / _unit.uds.HealthMax);
                float curValue01 = Mathf.Clamp01((float)_unit.uds.Health / _unit.uds.HealthMax);
                healthBarInfo.ChangeValue(prevValue01, curValue01,
                    _unit.uds.Health.ToString());
            }
            else
            {
                healthBarInfo.ChangeValue(0, 0, "");
            }
        }


        /// <summary>
        /// With visibleTime 3 at time 10, visTime becomes 13: the panel stays opaque until 12.5,
        /// fades to 0 by 13, and is deactivated by the first _SetPos after that.
        /// </summary>
        public void ShowInfo(float visibleTime)
        {
            visTime = Time.time + visibleTime;
            gameObject.SetActive(true);
            canvas.alpha = 1;
        }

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

        void _SetPos()
        {
            // Before Init there is no unit, so the panel stays where it is.
            if (!_unit)
            {
                return;
            }

            // The player's own panel skips both fading and placement, keeping its layout position
            // and the full alpha set by SetAsPlayer.
            if (!isSelfPlayer)
            {
                if (visTime > Time.time)
                {
                    // Remaining time is clamped to 0..0.5 and doubled, so 0.25 s left gives alpha
                    // 0.5 and anything over 0.5 s gives 1.
                    canvas.alpha = Mathf.Clamp((visTime - Time.time),0, 0.5f) * 2f;
                }
                else
                {
                    // Deactivation stops the OnGUI calls; the next ShowInfo reactivates the panel,
                    // and OnEnable places it at once. Placement below still runs in this call.
                    gameObject.SetActive(false);
                }

                // Anchors the panel 1.25 units above the unit's pivot.
                Vector3 unit_head_pos = _unit.transform.position + Vector3.up * 1.25f;

                if (!Rc.PointOppositeCam(unit_head_pos))
                {
                    // WorldToScreenPoint returns pixel coordinates plus depth, and the depth is
                    // dropped for the overlay position.
                    Vector3 hpos = Camera.main.WorldToScreenPoint(unit_head_pos);
                    transform.position = new Vector3(hpos.x, hpos.y, 0);
                }
                else
                {
                    // When Rc.PointOppositeCam returns true, the panel is moved to screen height
                    // 2500 instead of the projected point.
                    transform.position = Vector3.up * 2500;
                }
            }
        }
    }

    /// <summary>
    /// Holds a serialized icon and a colour array, with no behaviour of its own.
    /// </summary>
    public class HungreProgress : GModel
    {
        [SerializeField] private Image _imageHungreIcon;
        [SerializeField] private Color[] humgreStageColors;
    }
}
