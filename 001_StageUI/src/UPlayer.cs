/*
 * Drives a player unit on the client. Field listeners on the entity data mirror the belt slots,
 * active slot, main-hand item and belt size into reactive properties, and ask the server for item
 * info whenever a non-active slot changes. RpcHandler fills slots from those replies and spawns
 * thrown drops. Positions arrive through EntityStream as previous and next snapshots, which Update
 * interpolates only while the unit is not predicted; a predicted unit has its pose pushed by the
 * XCharController that PredictIt creates. Every frame also derives walk and idle animation values
 * from actual displacement and aims the main-hand item at the camera's raycast hit.
 */
using System;
using System.Linq;
using Config;
using Items;
using UniRx;
using UnityEngine;

public class UPlayer : UUnit {
    public override EntityData dto => ds;
    /// <summary>
    /// Concrete data for this unit; dto exposes the same object to the base class, so uds and ds
    /// refer to one instance.
    /// </summary>
    public   PlayerData  ds = new PlayerData();
    [SerializeField] private Animator    _anima;
    
    public Transform    headCamFollow;
    [SerializeField] private Transform _head;
    [SerializeField] private GameObject _sackAnchor;

    public IntReactiveProperty              ActiveSlotRx      = new IntReactiveProperty();
    public IntReactiveProperty              MaxBeltSlotRx     = new IntReactiveProperty();
    public FloatReactiveProperty            idleWalkRunValue  = new FloatReactiveProperty();

    /// <summary>
    /// Movement values rebuilt from observed displacement rather than from input, so remote and
    /// predicted units animate the same way.
    /// </summary>
    private Vector3 restoredMoveDir;
    private float   restoredMoveThrottle;
    private Vector3 restPrevPosition;

    private bool _isAccumStep = true;
    private Vector3 _sndPrevPos;
    private float   _stepTime;
    
    [SerializeField] private float _vspeed;
    [SerializeField] private float _verHitTreshold;

    private int animaState;

    /// <summary>
    /// The last two network snapshots plus localLerpFrac, the blend progress from _prev* to _next*
    /// (0 is the previous snapshot, 1 the newest).
    /// </summary>
    private Vector3 _nextPos;
    private Vector3 _prevPos;
    private float   _nextAltitude;
    private float   _prevAltitude;
    private float   _nextOrient;
    private float   _prevOrient;
    private float   localLerpFrac;
    private float   _cameraAltitude;

    public override void EntityAwake() {
        base.EntityAwake();
        
        // A unit whose PlayerId equals this fixed value is switched to entity-controlled
        // prediction right after base setup, which also makes it the current Player.
        if(ds.PlayerId == 70013)
            PredictIt((int)ePlayerControlledMode.ENTITY_CONTOLLED);
    }

    private void Awake() {
        // Prefills SlotsRx with one null per slot, so the listeners and RpcHandler can assign by
        // index; without this, SlotsRx[i] = ... would be out of range.
        for (int i = 0; i < ds.TotalSlotsAmount; i++) {
            SlotsRx.Add(null);
        }

        // Every field from SLOT_FIRST up to but excluding COIN_AMOUNT is treated as a slot field.
        // slotIndex is declared inside the loop, so each lambda captures its own index.
        for (ePlayerField fieldKey = ePlayerField.SLOT_FIRST; fieldKey < ePlayerField.COIN_AMOUNT; fieldKey++) {
            var  slotIndex = ds.Slot2Index(fieldKey);
            this.AddFieldListener(fieldKey, this,
                ()  => {
                    // The active slot is skipped because the MAIN_HAND listener fills it from the
                    // live item.
                    if (slotIndex == ds.ActiveSlot) {
                        return;
                    }
                    var itemGuid = ds.GetItemByIndex(slotIndex);
                    // A non-empty guid is resolved asynchronously: the SMSG_ITEM_INFO reply fills
                    // the slot in RpcHandler. An empty guid clears the slot at once.
                    if (itemGuid) {
                        var snd = new NetPacket(eOpcode.CMSG_ITEM_INFO);
                        snd.addGUID(itemGuid);
                        WorldClient.Inst.Send(snd);
                    }
                    else {
                        SlotsRx[slotIndex] = null;
                    }
                }
            );
        }

        this.AddFieldListener(ePlayerField.ACTIVE_SLOT, this, (() => {
            ActiveSlotRx.Value = ds.ActiveSlot;
            // The sack anchor is hidden only while slot 1 is active.
            _sackAnchor.SetActive(!(ds.ActiveSlot == 1));
        }));
        
        this.AddFieldListener(eUnitField.MAIN_HAND, this, () => {
            // Clearing first makes subscribers see a change even when the field is set to the item
            // already held.
            MainHandRx.Value = null;
            SlotsRx[ds.ActiveSlot] = null;

            UItem newMainhand = EntityManager.Get<UItem>(uds.MainHand);
            if (newMainhand != null) {
                SlotsRx[ds.ActiveSlot] = new ItemProtoInfo(newMainhand);
                // The item is parented with worldPositionStays false and its local transform
                // reset, so it sits exactly at the gun container.
                newMainhand.transform.SetParent(Gun3DContainer,false);
                newMainhand.transform.Reset();
            }
            MainHandRx.Value = newMainhand;
        });
        
        this.AddFieldListener(ePlayerField.MAX_BELT_SLOT, this, (() => {
            MaxBeltSlotRx.Value = ds.MaxBeltSlot;
        }));
    }

    /// <summary>
    /// Linear search over the slots; returns null when no slot holds that guid or the slot is still
    /// empty.
    /// </summary>
    public ItemProtoInfo GetItemInfo(ObjectGuid itemGuid) {
        
        foreach (var itemInfo in SlotsRx) {
            if (itemInfo != null && itemInfo.Guid == itemGuid) {
                return itemInfo;
            }
        }

        return null;
    }

    /// <summary>
    /// Spawns a local copy of the dropped item under the gun container so it starts at the hand,
    /// then unparents it before throwing. With a forward of (0,0,1), the first vector is (3·up +
    /// forward)·2 = (0,6,2). Both vectors are applied as ForceMode.VelocityChange, so mass does not
    /// scale them.
    /// </summary>
    public void DropItemHandler(ObjectGuid itemGuid, int itemEntryId) {
        var itemPref = dbc.GetItem(itemEntryId).Prefab;
        var newItem = Instantiate(
            Resources.Load<UItem>(itemPref), 
            _gun3DContainer
            );
        
        newItem.ds.Guid = itemGuid;
        newItem.ds.EntryId = itemEntryId;
        newItem.ds.PlayerOwner = Guid;
        newItem.ds.Contained = ObjectGuid.Empty;
            
        newItem.transform.Reset();
        newItem.transform.parent = null;
        newItem.gameObject.SetActive(true); //No container active = false from start
        
        newItem.gameObject.GetComponent<ItemDropHelper>()
               .ThrowIt(newItem, (3 * Vector3.up + headCamFollow.forward) * 2,
               (headCamFollow.right + 0.5f * headCamFollow.up) * 10, ForceMode.VelocityChange );
    }

    public override void RpcHandler(NetPacket data) {
        switch (data.cmd) {
            case eOpcode.SMSG_ITEM_DROP_BEGIN: {
                var signalObject = data.getGUID();
                // The item entry arrives as one byte and is passed on as itemEntryId.
                var itemIndex = data.getByte();
                DropItemHandler(signalObject, itemIndex);
            }
            break;
            
            case eOpcode.NEW_ITEM_SLOT: {
                var itemIndex = data.getByte();
            }
            break;
            
            case eOpcode.SMSG_ITEM_INFO: {
                var itemGuid = data.getGUID();
                var itemEntryId = data.getByte();
                var itemStack = data.getUShort();
                
                // Replies for items no longer in any slot are ignored.
                var slotIndex = ds.ItemIndex(itemGuid);
                if (slotIndex == -1) {
                    return;
                }

                SlotsRx[slotIndex] = new ItemProtoInfo(itemGuid, dbc.GetItem(itemEntryId), itemStack);
            }
            break;
        }
    }
    
    private void _SolveRestoredMove() {
        // Velocity is computed from the displacement since last frame. Vertical speed goes to
        // _vspeed and is then zeroed, so only horizontal motion drives the animation.
        var v3 = (transform.position - restPrevPosition) / Time.deltaTime;
        restPrevPosition = transform.position;
        _vspeed = v3.y;
        v3.y = 0;

        //Определение времени для всего что не перенести на сервер.
        var diff = _sndPrevPos - transform.position;
        diff.y = 0;

        // The step timer restarts only when all three hold: moved more than 0.2 horizontally since
        // the last mark, 0.35 s have passed, and speed is above 0.1.
        if (diff.magnitude > 0.2f) {
            if (Time.time > _stepTime) {
                if (v3.magnitude > 0.1f) {
                    _stepTime = Time.time + 0.35f;
                    _sndPrevPos = transform.position;
                }
            }
        }

        // Rises at 5 per second while moving faster than 0.01 and falls at 7.5 per second
        // otherwise, clamped to 0..1. From 0 it takes 0.2 s of movement to reach 1.
        idleWalkRunValue.Value = Mathf.Clamp01(idleWalkRunValue.Value + (v3.magnitude > 0.01f ? 1.0f : -1.5f) * 5f * Time.deltaTime);

        // Throttle changes by 10 per second, so it goes from 0 to full in 0.1 s. The direction
        // updates only above 0.005, so a stopping unit keeps its last heading.
        if (v3.magnitude >= 0.005f) {
            restoredMoveDir = v3.normalized;
            restoredMoveThrottle += 10f * Time.deltaTime;
            restoredMoveThrottle = Mathf.Min(1, restoredMoveThrottle);
        }
        else {
            restoredMoveThrottle -= 10f * Time.deltaTime;
            restoredMoveThrottle = Mathf.Max(0, restoredMoveThrottle);
        }

        if (_anima) {
            _anima.SetFloat("walk_legs", restoredMoveThrottle);
        }
    }

    private void _SolveAnimation() {
        // animaState 0 is idle and 1 is walk; CrossFade is called only on a transition so the
        // blend is not restarted every frame.
        if (restoredMoveThrottle >= 0.01f) {
            if (animaState == 0) {
                _anima.CrossFade("walk", 0.1f);
                animaState = 1;
            }
        }
        else {
            if (animaState != 0) {
                animaState = 0;
                _anima.CrossFade("idle", 0.25f);
            }
        }
        //Смена направления Х моего союника.
        _anima.transform.localRotation = Quaternion.Euler(0, smoothOrient, 0);
    }

    public XCharController PredictModel {
        get;
        private set;
    }

    /// <summary>
    /// Snaps position, snapshots and smoothed angles to the same values, so the next interpolation
    /// starts here instead of gliding from the old place.
    /// </summary>
    protected void _PlaceTransfrom(Vector3 pos, float orient) {
        transform.position = _nextPos = _prevPos = pos;
        
        restPrevPosition = pos;
        _nextAltitude = _prevAltitude = 0;
        smoothOrient = _nextOrient = _prevOrient = orient;
        smoothAltitude = 0;
        LerpTransform(_nextPos, _nextAltitude, _nextOrient);
    }

    public override void EntityDestroy() {
        Destroy(gameObject);
    }

    /// <summary>
    /// A repeat of the current mode does nothing. A non-zero mode creates a fresh controller bound
    /// to this unit and makes it the Player; mode 0 drops the controller.
    /// </summary>
    public override void PredictIt(int mode) {
        if (predictedMode == mode) {
            return;
        }

        if (mode != 0) {
            predictedMode = mode;
            // The old controller is destroyed first so two controllers never drive the same unit.
            if (PredictModel == true) Destroy(PredictModel.gameObject);
            PredictModel = Instantiate(G.gameConst.predict_XCharModel);
            PredictModel.SetControlledUnit(this);
            
            Player.SetPlayer(this);
         
            if (mode == (int)ePlayerControlledMode.ENTITY_CONTOLLED) {
                PredictModel.gameObject.tag = "Player";
            }
        }
        else {
            predictedMode = 0;
            if (PredictModel == true) {
                Destroy(PredictModel.gameObject);
            }
        }
    }
    
    public float            smoothOrient   {get; private set;}
    public float            smoothAltitude {get; private set;}
    
    
    /// <summary>
    /// Each snapshot shifts next into prev and resets localLerpFrac to 0, so Update blends from the
    /// previous snapshot toward the newest one.
    /// </summary>
    public override void EntityStream(netbuf_s nbuf) {
        localLerpFrac = 0f;
        _prevPos      = _nextPos;
        _prevOrient   = _nextOrient;
        _prevAltitude = _nextAltitude;

        _nextPos      = Rc.READ_VEC3(nbuf);
        _nextOrient   = Rc.READ_ROT8(nbuf);
        _nextAltitude = Rc.READ_ROT8(nbuf);
    }

    private void OnDestroy() {
        if (PredictModel == true) {
            Destroy(PredictModel.gameObject);
        }
    }

    /// <summary>
    /// NETWORK MOVE INTERPOLATION
    /// </summary>
    private void Update() {
        // localLerpFrac reaches 1 after 1/kTickRate seconds, one server tick. The cap of 2 bounds
        // extrapolation to one extra tick span.
        localLerpFrac += G.kTickRate * Time.deltaTime;
        localLerpFrac = Mathf.Min(localLerpFrac, 2.0f);
        
        if (predictedMode == 0) {
            // The position formula is unclamped, so a fraction above 1 extrapolates along the last
            // snapshot delta. Mathf.LerpAngle clamps t, so the angles stop at the newest snapshot.
            var fromNextPos = _prevPos + localLerpFrac * (_nextPos - _prevPos);
            LerpTransform(
                nextPos:    fromNextPos,
                viewOrient: Mathf.LerpAngle(_prevOrient,   _nextOrient,   localLerpFrac),
                viewAlt:    Mathf.LerpAngle(_prevAltitude, _nextAltitude, localLerpFrac)
            );
        }

        _SolveRestoredMove();
        SolveGunContainer();
    }

    private Vector3 _weaponAimPoint;
    private void SolveGunContainer() {
        //Вычисляем перицеление для оружия.
        var camera = Camera.main.transform;
        // Casts a ray of up to 100 units, skipping layers 2, 4 and 8. On a miss the aim point is
        // placed 100 units ahead, so the aim direction is always defined.
        if(Physics.Raycast(new Ray(camera.position, camera.forward), out var hit, 100, ~(1<<2|1<<4|1<<8 )) ) {
            _weaponAimPoint = hit.point;
        }
        else {
            _weaponAimPoint = camera.position + camera.forward * 100;
        }

       
        if (MainHandRx.Value != null) {
            MainHandRx.Value.containerPos = _gun3DContainer.position;
            MainHandRx.Value.containerDir =(_weaponAimPoint - _gun3DContainer.transform.position).normalized;
        }
    }

    protected virtual void LerpTransform(Vector3 nextPos, float viewOrient, float viewAlt) {
        // Horizontal position eases by 10·dt per frame while y is copied directly, so vertical
        // motion has no lag. Yaw and pitch ease by 30·dt, and the head pitches about the left axis
        // on top of the body yaw.
        var pos = Vector3.Lerp(transform.position, nextPos, 10 * Time.deltaTime);
        pos.y = nextPos.y;
        transform.position = pos;
        
        smoothOrient   = Mathf.LerpAngle(smoothOrient,   viewOrient, 30f * Time.deltaTime);
        transform.rotation = Quaternion.AngleAxis(smoothOrient, Vector3.up);
        
        smoothAltitude = Mathf.LerpAngle(smoothAltitude, viewAlt,   30f * Time.deltaTime);
        _cameraAltitude = smoothAltitude;
        _head.rotation   = transform.rotation * Quaternion.AngleAxis(_cameraAltitude, Vector3.left);
    }

    /// <summary>
    /// Called every frame by the local controller. Aligning _prevPos and _nextPos with the set
    /// position means interpolation resumes from here if prediction stops.
    /// </summary>
    public void LocalController_SetVars(Vector3 pos, float viewOrient, float viewAlt) {
        _prevPos = _nextPos = pos;
        transform.position = pos;
        
        smoothOrient   = viewOrient;
        _cameraAltitude = viewAlt;
        headCamFollow.rotation = Quaternion.AngleAxis(viewOrient, Vector3.up) * Quaternion.AngleAxis(_cameraAltitude, Vector3.left);
    }
}
