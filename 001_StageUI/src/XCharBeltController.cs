/*
 * Keeps the belt HUD text and the F and Tab actions current. Any change to the focused container,
 * the main-hand item or the active slot rebuilds the message and the flags. Update acts on those
 * flags by sending pickup, drop or swap packets.
 */
using Items;
using UniRx;
using UnityEngine;

public class XCharBeltController : GModel {
    [SerializeField] private XCharController _charControl;
    UPlayer _charModel => _charControl._carry;
    private UItemContainer _pickContainer;
    private UItem _mainHand;
    bool _canDrop;
    bool _canPick;
    bool _canSwap;

    void Start() {
        _charControl.FocusedItemRx
            .Subscribe((itemContainer) => {
                _pickContainer = itemContainer;
                _BuildHudMsg();
            })
            .AddTo(this);

        _charModel.MainHandRx
            .Subscribe((item) => {
                _mainHand = item;
                _BuildHudMsg();
            })
            .AddTo(this);

        _charModel.ActiveSlotRx
            .Subscribe((int x) => {
                _BuildHudMsg();
            })
            .AddTo(this);
    }

    void _BuildHudMsg() {
        // Clearing the item lines does not end the method; the belt text and the flags are still
        // rebuilt below.
        if (_mainHand == null) {
            HudInteractive.Inst.SetItemAction("");
            HudInteractive.Inst.SetItemStatus("");
        }

        string log = "";
        _canDrop = _charModel.ds.HasItemInHand;
        _canPick = _pickContainer != null;
        // With the bag active both flags are cleared, so F does nothing here.
        if (_charModel.ds.IsBagActive) {
            _canDrop = false;
            _canPick = false;
        }

        if (_canDrop) log = "Drop [<color=lime>F</color>]";
        // Pick is written last, so it replaces the drop text, which matches Update checking pick
        // first.
        if (_canPick) log = "Pick [<color=lime>F</color>]";

        // Swap needs a selected slot above 1 and either an item in hand or a non-empty bag.
        // Example: slot 2 with an item and a non-empty bag offers SwapToBag. With no item and an
        // empty bag, the else clears _canSwap, so Tab sends nothing.
        _canSwap = _charModel.ds.IsAnySlotSelected && _charModel.ds.ActiveSlot > 1;
        var hasItem = _charModel.ds.HasItemInHand;
        if (_canSwap && hasItem && !_charModel.ds.IsBagEmpty) {
            log += (log.Length == 0 ? "" : "\n") + "SwapToBag [<color=lime>Tab</color>]";
        }
        else if (_canSwap && !hasItem && !_charModel.ds.IsBagEmpty) {
            log += (log.Length == 0 ? "" : "\n") + "PickFromBag[<color=lime>Tab</color>]";
        }
        else if (_canSwap && hasItem && _charModel.ds.IsBagEmpty) {
            log += (log.Length == 0 ? "" : "\n") + "MoveToBag [<color=lime>Tab</color>]";
        }
        else {
            _canSwap = false;
        }
        HudInteractive.Inst.SetBeltStatus(log);
    }

    void Update() {
        if (Input.GetKeyDown(KeyCode.F)) {
            if (_canPick) {
                _PickUpFromFloorContainer();
            } else if (_canDrop) {
                _DropItem();
            }
        }

        if (_canSwap && Input.GetKeyDown(KeyCode.Tab)) {
            var packet = new NetPacket(eOpcode.CMSG_SWAP2BAG, 256);
            WorldClient.Inst.Send(packet, true);
        }
    }

    void _PickUpFromFloorContainer() {
        var packet = new NetPacket(eOpcode.PLAYER_PICKUP_ITEM, 256);
        packet.addGUID(_pickContainer.Guid);
        WorldClient.Inst.Send(packet, true);
    }

    void _DropItem() {
        var packet = new NetPacket(eOpcode.CMSG_ITEM_DROP_BEGIN, 256);
        WorldClient.Inst.Send(packet, true);
    }
}
