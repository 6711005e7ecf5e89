/*
 * Gathers aim and action input. Key presses fire static events for reload (R), drop (F) and slot
 * choice (keys 1 to 9), the left mouse button raises fireActivateEvent, and holding the right
 * button turns mouse motion into yaw and pitch. Deltas pile up in _rawDeltaX and _rawDeltaY, are
 * added to the static cursorOrient and cursorAlt in Update, then zeroed. MouseInput runs in
 * LateUpdate, after Update, so its deltas reach the outputs on the next frame.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class XAimFPSInput : EventTrigger {
    public static XAimFPSInput Inst;
    public static MEvent<bool> fireActivateEvent = new MEvent<bool>();
    public static MEvent reloadActivateEvent = new MEvent();
    public static MEvent dropItemFromMainHand = new MEvent();
    public static MEvent<int> changeActiveSlot = new MEvent<int>();
    
    Vector2 _touchStartPos = Vector2.zero;

    float _clickStartTime;

    [SerializeField] private RectTransform towerMovePanel;
    [SerializeField] private RectTransform towerMovePipka;

    [SerializeField] private float fastDecayMove = 8;

    float _rawDeltaX;
    float _rawDeltaY;
    float lerpDeltaX;

    Vector2 _pipkaTargetPos = Vector2.zero;
    public static float cursorOrient { get; private set; }
    public static float cursorAlt { get; private set; }
    public static bool activateAim { get; private set; }
    Vector2 _aimDir;
    Vector2 _lastTouchPos;
    float _pointerUpTime;
    /// <summary>
    /// -1 means no pointer is held; MouseInput also uses this as the gate for firing.
    /// </summary>
    int _curTouch = -1;
    Vector2 _initialPanelPos = Vector2.zero;
    bool _touchInFireZone;
    public BoolReactiveProperty fixCameraActive = new BoolReactiveProperty();
    bool _riseFromDeadZone;
    public bool doUseActive;
    float prevCameraDelta;

    void Awake() { Inst = this; }

    void Start() {
        cursorOrient = 0;
        _initialPanelPos = towerMovePanel.anchoredPosition;
    }

    void SolvePanelPos(Vector2 scPos) {
        scPos.x /= G.screenXMul;
        // Undoes the earlier x scaling, measures x from the right screen edge, then rescales.
        // Example: with Screen.width 1920 and raw x 1800, the panel x becomes -120 times
        // G.screenYMul; y is kept as given.
        scPos.x = (scPos.x - Screen.width) * G.screenYMul;
        towerMovePanel.anchoredPosition = scPos;
    }

    void OnApplicationFocus(bool focus) {
    }

    Vector2 _savedMousePos;

    void MouseInput() {
        var aimActive = true;
        // Firing starts only while a pointer is held on this trigger; doUseActive records it so
        // the release sends one matching false.
        if (aimActive && _curTouch != -1 && Input.GetMouseButtonDown(0)) {
            doUseActive |= aimActive;
            fireActivateEvent.FireEvent(true);
        }

        if (doUseActive && Input.GetMouseButtonUp(0)) {
            doUseActive = false;
            fireActivateEvent.FireEvent(false);
        }

        const float mouseMove = 6.25f;
        if (Input.GetMouseButtonDown(1)) {
            // Holding the right button locks the view: the cursor is hidden and warped back to the
            // saved spot each frame, so it stays put while the mouse steers. Example: sensitivity
            // 2 and a Mouse X of 1 add 2 × 0.03 × 6.25 = 0.375 to the yaw.
            _savedMousePos = Mouse.current.position.value;
            Cursor.visible = false;
            fixCameraActive.Value = true;
        }
        if (Input.GetMouseButton(1)) {
            _rawDeltaX += SaveBox.inst.cl_cam_sensivity * 0.03f * mouseMove * Input.GetAxis("Mouse X");
            _rawDeltaY += SaveBox.inst.cl_cam_sensivity * 0.03f * mouseMove * Input.GetAxis("Mouse Y");
            Mouse.current.WarpCursorPosition(_savedMousePos);
        }
        if (Input.GetMouseButtonUp(1)) {
            Mouse.current.WarpCursorPosition(_savedMousePos);
            Cursor.visible = true;
            fixCameraActive.Value = false;
        }

    }

    public override void OnPointerDown(PointerEventData eventData) {
        if (_curTouch != -1) {
            return;
        }

        if (eventData.pointerId == -1) eventData.pointerId = 255;

        // Stored as it comes, so the release and drag of the same pointer match it.
        _curTouch = eventData.pointerId;
        var initPosScn = eventData.position;
        initPosScn.x *= G.screenXMul;
        initPosScn.y *= G.screenYMul;
        _touchStartPos = initPosScn;
        _lastTouchPos = initPosScn;
        SolvePanelPos(initPosScn);
        _clickStartTime = Time.time + 0.3f;
    }

    public override void OnPointerUp(PointerEventData eventData) {
        if (eventData.pointerId == -1) eventData.pointerId = 255;
        if (_curTouch != eventData.pointerId) {
            return;
        }

        activateAim = false;
        _curTouch = -1;
        _pointerUpTime = Time.time;
        _pipkaTargetPos = Vector3.zero;
    }

    public override void OnDrag(PointerEventData eventData) {
        if (eventData.pointerId == -1) eventData.pointerId = 255;
        if (_curTouch != eventData.pointerId) {
            return;
        }
        var currPos = eventData.position;
        currPos.x *= G.screenXMul;
        currPos.y *= G.screenYMul;
        _lastTouchPos = currPos;
    }

    void TouchInput() {
        if (_curTouch != -1) {
            // The finger's horizontal offset from the start feeds yaw on every call, so holding
            // the finger aside keeps turning.
            var aimVec = _lastTouchPos - _touchStartPos;
            _rawDeltaX += aimVec.x;

            // Under 20 units is a dead zone with no aim. Past 160, the start point is dragged
            // toward the finger so the offset stays at 160. Example: an offset of 200 moves the
            // start 40 along the drag and caps the knob at 160.
            if (aimVec.magnitude < 20) {
                activateAim = false;
            } else {
                if (!activateAim) {
                    _riseFromDeadZone = true;
                }
                activateAim = true;

                if (aimVec.magnitude > 160) {
                    float extra = aimVec.magnitude - 160;
                    _touchStartPos += aimVec.normalized * extra;
                    aimVec = aimVec.normalized * 160;
                }

                // Taken after the start may have moved, so it is the capped direction.
                _aimDir = _lastTouchPos - _touchStartPos;
                _aimDir.Normalize();
            }
            _pipkaTargetPos = aimVec;

            SolvePipka();
            SolvePanelPos(_touchStartPos);
        } else {
            RestorePanelPos();
        }
    }

    void SolvePipka() {
        // Eases the knob toward its target, closing about a third of the gap per frame at 60
        // frames per second. Lerp clamps the factor, so a frame of 0.05 s or longer snaps it.
        towerMovePipka.anchoredPosition = Vector2.Lerp(towerMovePipka.anchoredPosition, _pipkaTargetPos, 20*Time.deltaTime);
    }

    void RestorePanelPos() {
        towerMovePanel.anchoredPosition = _initialPanelPos;
        towerMovePipka.anchoredPosition = Vector3.zero;
    }

    void FixedUpdate() { }

    void LateUpdate() {
        MouseInput();
    }

    void Update() {
        if (Input.GetKeyDown(KeyCode.R)) {
            reloadActivateEvent.FireEvent();
        }
        
        if (Input.GetKeyDown(KeyCode.F)) {
            dropItemFromMainHand.FireEvent();
        } 
        for (var i = 0; i < 9; i++) {
            if (Input.GetKeyDown(KeyCode.Alpha1 + i)) {
                changeActiveSlot.FireEvent(1 + i);
            }
        }
        // Applies the deltas gathered since the last Update, then clears them so each is counted
        // once.
        cursorOrient += _rawDeltaX;
        cursorAlt += _rawDeltaY;

        if (_riseFromDeadZone) {
            _riseFromDeadZone = false;
        }

        _rawDeltaX = 0;
        _rawDeltaY = 0;
    }

    //проверка цели под прицелом
    CEntity CameraOrientPotentialVictim(Vector3 fireStart, float orient) {
        var fireRange = 10;
        // Casts 10 units along the yaw from a point 0.75 ahead at a fixed height of 0.5. It
        // returns the CEntity only when the hit carries the Tank tag, otherwise null.
        var aimDir = Quaternion.Euler(0, orient, 0) * Vector3.forward;
        fireStart += aimDir * 0.75f;
        fireStart.y = 0.5f;
        if (Physics.Raycast(fireStart, aimDir, out var hit, fireRange) && hit.collider.CompareTag("Tank")) {
            return hit.collider.GetComponent<CEntity>();
        }

        return null;
    }
}
