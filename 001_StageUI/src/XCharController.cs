/*
 * Locally controls the unit passed to SetControlledUnit, which must be called before Start reads
 * that unit's position. Each Update reads cursor yaw and pitch, turns the body toward movement
 * input, or toward the main-hand aim direction while use is held and for two seconds after. It
 * then pushes the pose through LocalController_SetVars. LateUpdate sends the position and view
 * angles to the server at most once per G.kFixedDeltaTime. Fire and reload input go to the unit's
 * main-hand predictor, and a camera raycast keeps FocusedItemRx on the item container under the
 * cursor.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;


public class XCharController : GModel {
    public Transform   headCamFollow;
    public UPlayer     _carry     {get; private set;}
    private Items.UItem      _mainHandItem    => _carry.MainHandRx.Value;
    private IItemController _mainHandPredict => _carry.MainHandPredict;
    private bool    _hasItemMainHand       => _mainHandItem != null;

    private float   _sendTimer;
    
    public void SetControlledUnit(UPlayer unit) {
        _carry = unit;
        // Every main-hand change activates the current predictor, which is the empty dummy when
        // nothing is held. The subscription ends with this component.
        _carry.MainHandRx.Subscribe(item => {
            _mainHandPredict.Activate();
        })
            .AddTo(this);
    }

    private void Start() {
        _itemTouchMask = LayerMask.GetMask("wcontainer");
        transform.position = _carry.transform.position;

        XAimFPSInput.fireActivateEvent.AddListener(this, 
            isPressed => {
                _mainHandPredict.SignalFire(isPressed);
            });
        
        XAimFPSInput.reloadActivateEvent.AddListener(this, 
            () => {
                _mainHandPredict.SignalReload();
            });
    }
    private float _aimTurnUntil;

    public ReactiveProperty<UItemContainer> FocusedItemRx     {get; private set;}
        = new ReactiveProperty<UItemContainer>();
    public float headOrient {get; private set;}
    public float headPitch  {get; private set;}

    private void Update() {
        _ControlEntity();
        _ItemFocusedUpdate();
    }

    private void LateUpdate() {
        _BuildSimPacket();
    }

    private void _ControlEntity() {
        var position = transform.position;

        headPitch = XAimFPSInput.cursorAlt;
        headOrient = XAimFPSInput.cursorOrient;

        // Aim mode persists for 2 s after use input stops.
        if (XAimFPSInput.Inst.doUseActive || _aimTurnUntil > Time.time) {
            if (XAimFPSInput.Inst.doUseActive) {
                _aimTurnUntil = Time.time + 2;
            }
            if (_hasItemMainHand) {
                var dir2 = _mainHandItem.containerDir;
                // y is removed so the body only yaws toward the aim.
                dir2.y = 0;

                _carry.transform.rotation = Quaternion.Slerp(
                    _carry.transform.rotation,
                    Quaternion.FromToRotation(Vector3.forward, dir2), 10f * Time.deltaTime
                );
            }
        }
        else {
            // Движение за курсором
            var moveDir = Quaternion.AngleAxis(headOrient, Vector3.up) * MoveInput.moveDir.normalized;
            
            _carry.transform.forward = Vector3.Slerp(
                _carry.transform.forward, moveDir, 10f * Time.deltaTime
            );
        }

        //Поворот тела по курсору.
        transform.rotation = Quaternion.AngleAxis(headOrient, Vector3.up);
        // Pitch turns only the camera follow point, never the body.
        headCamFollow.localRotation = Quaternion.AngleAxis(headPitch, Vector3.left);
        
        // Passes this controller's own position, so the unit follows the controller.
        _carry.LocalController_SetVars(position, headOrient, headPitch);
    }
    
    // Обновляем данные на сервер
    private void _BuildSimPacket() {
        // Throttles sending to at most one packet per G.kFixedDeltaTime.
        if (_sendTimer > Time.time) {
            return;
        }
        _sendTimer = Time.time + G.kFixedDeltaTime;
        
        var position = transform.position;

        NetPacket snd = new NetPacket(eOpcode.SIM_CONTROLLED, 256);
        snd.addGUID(_carry.Guid);
        snd.addFloat(position.x);
        snd.addFloat(position.y);
        snd.addFloat(position.z);

        headOrient  = XAimFPSInput.cursorOrient;
        headPitch  = XAimFPSInput.cursorAlt;
        
        // Header rotation 
        var orient = ((((int)((headOrient + 360) * 100)) % 36000)) / 100.0f;
        snd.addFloat(orient);
        
        var cameraAlt = ((((int)((headPitch + 360) * 100)) % 36000)) / 100.0f;
        snd.addFloat(cameraAlt);

        snd.addByte(0);
        WorldClient.Inst.Send(snd, false, eSendMode.SERVER);
    }

    private void _ItemFocusedUpdate() {
        if (Player.InstRx.Value == null) {
            return;
        }
        
        Ray ray;
        // стреляем только из центра если включен фикс курсора
        if (XAimFPSInput.Inst.fixCameraActive.Value) {
            ray = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
        }
        else {
            ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        }

        var hasTouchedSomething = false;
        // Searches up to 20 units within the "wcontainer" mask, and only trigger colliders on
        // layer 7 count.
        if (Physics.Raycast(ray, out var hit, 20, _itemTouchMask)) {
            if (hit.collider.isTrigger && hit.collider.gameObject.layer == 7) {
                hasTouchedSomething = true;
                // The component is looked up only when a different object is hit, so FocusedItemRx
                // publishes changes rather than every frame. A failed TryGetComponent leaves
                // _touchedContainer null and keeps the earlier focus.
                if (_touchedContainer == null ||
                    !_touchedContainer.gameObject.Equals(hit.transform.gameObject)) {
                    
                    if (!hit.transform.gameObject.TryGetComponent(out _touchedContainer)) {
                        Debug.LogError(hit.transform.gameObject.name);
                        return;
                    }

                    FocusedItemRx.Value = _touchedContainer;
                }
            }
        }

        // A miss or a non-matching hit clears the focus.
        if (!hasTouchedSomething) {
            _touchedContainer = null;
            FocusedItemRx.Value = null;
        }
    }

    private UItemContainer _touchedContainer;
    private int             _itemTouchMask;
}
