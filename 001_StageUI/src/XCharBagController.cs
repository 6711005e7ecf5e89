/*
 * Handles a bag held in the main hand: it shows the bag's fill on the HUD, offers store or unstore
 * on F, and toggles slots on G. Changes to the main-hand item or the focused container rebuild the
 * HUD text and the flags that Update acts on. AddTo ties each subscription to this component.
 */
using Items;
using UniRx;
using UnityEngine;

public class XCharBagController : MonoBehaviour {
    [SerializeField] private XCharController _charControl;
    UPlayer _charModel => _charControl._carry;
    PlayerBag _bagModel;
    private UItemContainer _pickContainer;
    bool _canPick;
    bool _canDrop;

    void Start() {
        _charModel.MainHandRx
            .Subscribe(item => {
                _bagModel = null;
                if (item is PlayerBag) {
                    _bagModel = item as PlayerBag;
                }

                BuildMsg();
            })
            .AddTo(this);
        _charControl.FocusedItemRx
            .Subscribe(itemContainer => {
                _pickContainer = itemContainer;
                BuildMsg();
            })
            .AddTo(this);
    }

    void Update() {
        if (Input.GetKeyDown(KeyCode.G)) {
            _charModel.MainHandPredict.Disactivate();
            var packet = new NetPacket(eOpcode.CL_SELECT_SLOT, 256);
            // Sends 0 when slot 1 is active and 1 for any other slot.
            packet.addByte(_charModel.ds.ActiveSlot == 1 ? 0 : 1);
            WorldClient.Inst.Send(packet, true);
        }

        if (_bagModel != null && Input.GetKeyDown(KeyCode.F)) {
            if (_canPick) {
                var packet = new NetPacket(eOpcode.PLAYER_PICKUP_ITEM, 256);
                packet.addGUID(_pickContainer.Guid);
                WorldClient.Inst.Send(packet, true);
            } else if (_canDrop) {
                var packet = new NetPacket(eOpcode.e2s_requestUnstorePlayerBag, 256);
                WorldClient.Inst.Send(packet, true);
            }
        }
    }

    void BuildMsg() {
        // Without a bag the flags keep their last values; Update ignores them because it checks
        // _bagModel first.
        if (_bagModel == null) {
            return;
        }

        // Storing takes priority, since unstore needs a non-empty bag and nothing to pick up.
        // Example: 3 of 10 charges shows 3/10, and a full bag shows Full (10).
        _canPick = _pickContainer != null;
        _canDrop = _bagModel.ds.ChargeAmount != 0;
        _canDrop &= !_canPick;

        string actionText = "";
        if (_bagModel.IsFull) {
            actionText = string.Format("Full ({0})", _bagModel.ds.ChargeMax);
        }
        else {
            actionText = string.Format("{0}/{1}", _bagModel.ds.ChargeAmount, _bagModel.ds.ChargeMax);
        }
        HudInteractive.Inst.SetItemStatus(actionText);
        actionText = "";
        if (_canPick) {
            actionText = "Store [F]";
        } else if (_canDrop) {
            actionText = "Unstore [F]";
        }
        HudInteractive.Inst.SetItemAction(actionText);
    }
}
