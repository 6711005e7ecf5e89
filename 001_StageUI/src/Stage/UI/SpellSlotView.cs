/*
 * Shows one spell slot button and gates its use with a lock bitmask. One bit is set while mana is
 * too low, the other while the slot's time is still ahead of server time. Awake hides the view and
 * waits for a player, whose slot data OnChangeSlot applies. SolveLock redraws only when the mask
 * changes. OnPressed, reached by click or hotkey, either shakes a locked slot or sends the use
 * request.
 */
using Config;
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Stage.UI
{
    public class SpellSlotView : GModel
    {
        [SerializeField] private eSlot slotName;
        [SerializeField] private Image spellIcon;
        [SerializeField] private KeyCode keyCode;

        const int kLockMana = (1 << 0);
        const int kLockDuringActive = (1 << 1);

        /// <summary>
        /// Zero means usable; values 1 to 3 are combinations of kLockMana and kLockDuringActive.
        /// </summary>
        private int _lockedFlag;
        private int _lockedFlagPrev;
        private float _timeToEnable;
        private int _manaCost;

        /// <summary>
        /// Static, so one cooldown is shared by every slot view: using any slot blocks all of them
        /// for the same span.
        /// </summary>
        static float _cdwnSpellUsed;

        private void Awake()
        {
            this.gameObject.SetActive(false);
            Player
            .InstRx
            .Subscribe(pchar =>
            {
                if (pchar)
                {
                    OnChangeSlot((int)slotName, Player.InstRx.Value.spellSlot[(int)slotName]);
                }
            }).AddTo(this);

            GetComponent<Button>().onClick.AddListener(OnPressed);
        }

        private void OnChangeDestroy()
        {
            gameObject.SetActive(false);
        }

        private void OnChangeSlot(int num, SpellSlot spellSlot)
        {
            if (num != (int)slotName)
                return;

            if (spellSlot == null)
            {
                gameObject.SetActive(false);
                return;
            }

            var entry = spellSlot.spellEntry;
            if (entry == null)
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);
            spellIcon.sprite = Resources.Load<Sprite>(entry.SpellIcon);
            // 255 never equals a mask built from these two bits, so SolveLock always redraws for
            // the new slot.
            _lockedFlagPrev = 255;
            _timeToEnable = spellSlot.time;

            _manaCost = spellSlot.manaCost;

            // Example: a slot time of 12.0 with server time 10.0 sets the active lock, and Update
            // clears it once server time passes 12.0.
            if (_timeToEnable > G.svFixedTime)
            {
                _lockedFlag |= kLockDuringActive;
            }

            SolveLock();
        }

        private void OnChangeMana(int mana)
        {
            // Example: a cost of 30 with mana 25 sets the mana bit and dims the icon; mana 30
            // clears the bit again.
            if (mana >= _manaCost)
            {
                _lockedFlag &= ~kLockMana;
            }
            else
            {
                _lockedFlag |= kLockMana;
            }

            SolveLock();
        }

        void Update()
        {
            if (Input.GetKeyDown(keyCode))
            {
                OnPressed();
            }

            if ((_lockedFlag & kLockDuringActive) > 0)
            {
                if (G.svFixedTime > _timeToEnable)
                {
                    _lockedFlag &= ~kLockDuringActive;
                    SolveLock();
                }
            }
        }

        void SolveLock()
        {
            if (_lockedFlag == _lockedFlagPrev)
                return;

            _lockedFlagPrev = _lockedFlag;

            // Unlocked plays a short punch and fades the icon back to full alpha; locked drops
            // alpha to 0.25 at once.
            if (_lockedFlag == 0)
            {
                transform.DOKill(true);
                spellIcon.transform.DOPunchScale(Vector3.one * 1.01f, 0.25f, 10, 1f);
                spellIcon.DOFade(1f, 0.25f);
            }
            else
            {
                transform.DOKill(true);
                spellIcon.color = new Color(1f, 1f, 1f, 0.25f);
            }
        }

        void OnPressed()
        {
            if (_lockedFlag > 0)
            {
                transform.DOKill(true);
                transform.DOShakePosition(0.5f, 20f, 50);
            }
            else if (_cdwnSpellUsed < Time.time)
            {
                // Example: a send at Time.time 10.0 with a 0.5 s cooldown blocks further sends
                // from every slot until after 10.5.
                _cdwnSpellUsed = Time.time + G.gameConst.spellSlotdUsedCldwn;
                CreateSendPacket.UseSpellSlot((int)slotName);
            }
        }
    }
}
