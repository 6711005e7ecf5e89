/*
 * Drives the belt bar of item slots for the current player. Awake clones ten plates from a
 * template, then follows Player.InstRx: the active slot position outlines and pulses one plate,
 * the maximum slot count decides how many plates pop in, and slot replacements refresh single
 * plates. Position 1 is the sack button and positions 2 and up map to plate position − 2. Clicks
 * send a select-slot packet, and three server opcodes show a pick-up, stack or drop log line for
 * five seconds.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class HudBeltItemSlots : GModel
{
    [SerializeField] GameObject _sackSlot;
    [SerializeField] Transform _slotPrefab;
    [SerializeField] TMPro.TextMeshProUGUI _txtItemDropPickLog;
    /// <summary>
    /// Seconds left before the pick-up log hides; Update counts it down.
    /// </summary>
    float _pickUpLogVisibleTime;

    List<Transform> _slots = new List<Transform>();
    /// <summary>
    /// Holds the current player's subscriptions so they can be dropped together.
    /// </summary>
    CompositeDisposable _compDispose = new CompositeDisposable();
    /// <summary>
    /// Delay step counter for the pop-in stagger, reset on each slot-count rebuild.
    /// </summary>
    int _fadeIndex;

    void Awake()
    {
        // All ten plates are made up front; the slot count only changes which are visible.
        for (int i = 0; i < 10; i++)
        {
            Transform slot = Instantiate(_slotPrefab, _slotPrefab.parent);
            slot.GetChild(0).GetComponent<Text>().text = (i + 1).ToString();
            slot.GetChild(1).GetComponent<Text>().text = "Empty";
            _slots.Add(slot);

            slot.gameObject.SetActive(false);

            // A per-iteration copy, so each click lambda keeps its own position instead of sharing
            // the loop variable; plate 0 maps to position 2.
            int slotPos = i + 2;
            slot.GetComponent<Button>().onClick.AddListener(() => SlotClickHandler(slotPos));
        }

        // The template goes once the copies exist, so it never shows as an extra slot.
        Destroy(_slotPrefab.gameObject);
        _sackSlot.GetComponent<Button>().onClick.AddListener(() => SlotClickHandler(1));

        Player.InstRx
            .Where(player => player != null)
            .Subscribe(player =>
            {
                // Drops the previous player's subscriptions so only the newest player drives the
                // plates.
                _compDispose.Clear();

                player.ActiveSlotRx.Subscribe(itemPos =>
                {
                    // Clearing every outline first leaves at most one highlighted; position 0
                    // highlights nothing.
                    _slots.ForEach(e => e.GetComponent<Outline>().enabled = false);
                    _sackSlot.GetComponent<Outline>().enabled = false;

                    if (itemPos != 0)
                    {
                        if (itemPos == 1)
                        {
                            _sackSlot.GetComponent<Outline>().enabled = true;
                        }
                        else
                        {
                            // e.g. position 5 lights plate 3.
                            int plateIndex = itemPos - 2;
                            Transform t = _slots[plateIndex];
                            t.GetComponent<Outline>().enabled = true;

                            Vector3 prevScale = t.localScale;
                            // Snapping to 80% and tweening back over 0.3 s gives a press pulse.
                            t.localScale = Vector3.one * 0.8f;
                            t.DOScale(prevScale, 0.3f).SetEase(Ease.OutFlash);

                        }

                    }

                }).AddTo(_compDispose);


                player.MaxBeltSlotRx.Subscribe(maxSlots =>
                {

                    _slots.ForEach(x => x.gameObject.SetActive(false));

                    // One plate fewer than maxSlots is shown, e.g. maxSlots 5 shows plates 0 to 3,
                    // positions 2 to 5, so maxSlots can be at most 11 for the ten plates.
                    int maxSlot = maxSlots - 1;
                    _fadeIndex = 0;
                    for (int i = 0; i < maxSlot; i++)
                    {
                        Transform slot = _slots[i];
                        slot.gameObject.SetActive(true);

                        // Shrunk near zero so the delayed tween grows it into view.
                        slot.localScale = Vector3.one * 0.001f;
							// Each pop-in starts 0.2 s after the previous one of this rebuild.
							MTask.Run(this, 0.2f * _fadeIndex++, () => {
								slot.DOScale(1f, 0.8f).SetEase(Ease.OutSine);
							});
                        // The slot list is indexed by position, hence i + 2.
                        _BuildPlate(i, player.SlotsRx[i + 2]);
                    }

                }).AddTo(_compDispose);


                // Only belt positions, above the sack and up to the current maximum, refresh a
                // plate.
                player.SlotsRx.ObserveReplace()
                    .Where(x => x.Index > 1 && x.Index <= player.ds.MaxBeltSlot)
                    .Subscribe(x =>
                    {
                        _BuildPlate(x.Index - 2, x.NewValue);

                    }).AddTo(_compDispose);
            })
            .AddTo(this);


        // MISC
        BattleScenarioClient.Inst.handleList[eOpcode.SMSG_ITEM_LOG_PICKUP] = data =>
        {
            // Each log packet carries an item template id and then a count, read in that order.
            int tid = data.getInt();
            int sc = data.getInt();
            // A count of zero or less shows as 1, e.g. 0 gives "x1".
            sc = sc > 0 ? sc : 1;
            BuildPickupLog($"Store: <b> {dbc.GetItem(tid).ID} x{sc}</b>");
        };

        BattleScenarioClient.Inst.handleList[eOpcode.SMSG_ITEM_LOG_STACKED] = data =>
        {
            int tid = data.getInt();
            int sc = data.getInt();
            sc = sc > 0 ? sc : 1;
            BuildPickupLog($"Stack: <b> {dbc.GetItem(tid).ID} x{sc}</b>");
        };

        BattleScenarioClient.Inst.handleList[eOpcode.SMSG_ITEM_LOG_DROP] = data =>
        {
            int tid = data.getInt();
            int sc = data.getInt();
            sc = sc > 0 ? sc : 1;
            BuildPickupLog($"Unstore: <b> {dbc.GetItem(tid).ID} x{sc}</b>");
        };

    }


    void BuildPickupLog(string msg)
    {
        _txtItemDropPickLog.gameObject.SetActive(true);
        _txtItemDropPickLog.text = msg;
        // Each message restarts the five-second window and replaces the previous text.
        _pickUpLogVisibleTime = 5;
    }

    void Update()
    {
        if (_pickUpLogVisibleTime > 0)
        {
            _pickUpLogVisibleTime -= Time.deltaTime;
            // Hides once as the countdown crosses zero; after that the outer check stays false.
            if (_pickUpLogVisibleTime <= 0)
            {
                _txtItemDropPickLog.gameObject.SetActive(false);
            }
        }
    }

    void SlotClickHandler(int itemPos)
    {
        UPlayer player = Player.InstRx.Value;
        // The predicted main-hand item is deactivated on every click, even outside the belt range.
        player.MainHandPredict.Disactivate();

        if (player.ds.IndexInBeltRange(itemPos))
        {
            // Activate Item:
            NetPacket sp = new NetPacket(eOpcode.CL_SELECT_SLOT);
            // Clicking the position that is already active sends 0 instead of the position.
            sp.addByte(player.ds.ActiveSlot == itemPos ? 0 : itemPos);
            WorldClient.Inst.Send(sp);
        }

    }

    void _BuildPlate(int index, Items.ItemProtoInfo itemProtoInfo)
    {
        Transform plate = _slots[index];
        Text txt = plate.GetChild(1).GetComponent<Text>();

        // A null item shows "Empty" and hides the plate's third child.
        if (itemProtoInfo == null)
        {
            txt.text = "Empty";
            plate.GetChild(2).gameObject.SetActive(false);
            return;
        }

        txt.text = itemProtoInfo.ItemEntry.ID;
        plate.GetChild(2).gameObject.SetActive(true);

    }



    void OnDestroy()
    {
        // Ends the player subscriptions; the Player.InstRx subscription is bound to this object by
        // AddTo(this).
        _compDispose.Clear();
    }
}
