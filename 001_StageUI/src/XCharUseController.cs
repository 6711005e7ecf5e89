/*
 * Lets the character use the main-hand item by holding E. The main-hand subscription records
 * whether the item's entry allows intake; holding E fills a progress bar over the item's
 * UseCastTime, and passing full sends ITEM_MELEE_ATTACK with the item guid. Slot-change input
 * sends a slot selection to the server.
 */
using System.Net.NetworkInformation;
using UniRx;
using UnityEngine;

public class XCharUseController : MonoBehaviour {
    [SerializeField] private XCharController _charControl;
    
    private UPlayer _charModel => _charControl._carry;
    
    private Items.UItem _item;
    private bool  _isUsable;
    private float _castProgress;
    private float _castDelta;
    private bool  _doCast;

    private void Start() {
        _charModel.MainHandRx.Subscribe(item => {
            _item = item;
            _isUsable = false;
            if (_item != null) {
                _isUsable = _item.ItemEntry.CanBeIntake;
            }

            BuildMsg();
        }).AddTo(this);

        XAimFPSInput.changeActiveSlot.AddListener(this,
            slotIndex => {
                // Input indexes are zero-based and slot ids one-based. Choosing the already active
                // slot sends 0 instead of its id.
                var slotId = slotIndex + 1;
                _charModel.MainHandPredict.Disactivate();
                
                if (_charModel.ds.IndexInBeltRange(slotId)) {
                    var snd = new NetPacket(eOpcode.CL_SELECT_SLOT);
                    snd.addByte(
                        _charModel.ds.ActiveSlot == slotId ? 0 : slotId //0 is array danglingLink
                    );
                    WorldClient.Inst.Send(snd);
                }
            });
    }
    
    private void BuildMsg() {
        if (_isUsable) {
             HudInteractive.Inst.SetItemAction("UseIt [E]");
        }
    }

    private void Update() {
        if (_isUsable) {
            if (Input.GetKeyDown(KeyCode.E)) {
                _doCast       = true;
                _castProgress = 0;
                // Progress reaches 1 after UseCastTime/1000 seconds. For example, 2000 gives 0.5
                // per second, so two seconds.
                _castDelta    = 1000f / _item.ds.UseCastTime;
            }

            if (Input.GetKeyUp(KeyCode.E)) {
                _doCast       = false;
                _castProgress = 0;
                HudInteractive.Inst.SetUseStatus("", _castProgress);
            }
        }

        // SignalUse fires on the frame progress passes 1, and the < 1 check then stops updates, so
        // it is sent at most once per press.
        if (_doCast && _castProgress < 1.0f) {
            _castProgress += _castDelta * Time.deltaTime;
            if (_castProgress > 1) {
                SignalUse(true);
            }
            HudInteractive.Inst.SetUseStatus("Eating", _castProgress);
        }
    }

    private void SignalUse(bool isSignal) {
        var snd = new NetPacket(eOpcode.ITEM_MELEE_ATTACK);
        snd.addGUID(_item.Guid);
        WorldClient.Inst.Send(snd);
    }
}
