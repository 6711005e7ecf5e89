/*
 * Turns movement input into the static moveDir and moveThrottle, which XCharCapsuleMover reads
 * when steering. The pointer handlers claim one pointer at a time. OnPointerDown stores its id and
 * scaled start position, OnDrag updates the position for that id only, and OnPointerUp releases it
 * and resets the panel. Update clears both outputs every frame, rebuilds them from the keyboard
 * and D-pad axes, then places the knob from the stored targets.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MoveInput : EventTrigger {
    [SerializeField] private RectTransform hullMovePanel;
    [SerializeField] private RectTransform hullMovePipka;
    [SerializeField] private RectTransform hullMovePipkaUnclamp;
    [SerializeField] private RectTransform hullMoveCompass;
    /// <summary>
    /// Id of the pointer that owns the stick; -1 means none is held.
    /// </summary>
    int curTouch = -1;
    Vector2 panelTargetPos, pipkaTargetPos, pipkaUnclampedTargetPos;

    Vector2 touchStartPos, touchCurrPos, touchFlowPos, initialPanelPos;
    Vector2 prevMoveDelta;
    public static Vector3 moveDir { get; private set; }
    public static float moveThrottle { get; private set; }

    void Start() {
        initialPanelPos = hullMovePanel.anchoredPosition;
    }

    void SolvePanelPos(Vector2 scPos) {
        scPos.x /= G.screenXMul;
        scPos.x = (scPos.x) * G.screenYMul;
        hullMovePanel.anchoredPosition = scPos;
    }

    void RestorePanelPos() {
        hullMovePanel.anchoredPosition = initialPanelPos;
        hullMovePipka.anchoredPosition = Vector3.zero;
    }

    void SolvePipka() {
        hullMovePipka.anchoredPosition = pipkaTargetPos;
        hullMovePipkaUnclamp.anchoredPosition = pipkaUnclampedTargetPos;
    }

    public override void OnPointerDown(PointerEventData eventData) {
        if (curTouch != -1) {
            return;
        }

        // The mouse reports -1 as its pointer id, which would clash with the free marker in
        // curTouch, so it is mapped to 255 here and in the release and drag handlers alike.
        if (eventData.pointerId == -1) eventData.pointerId = 255;

        curTouch = eventData.pointerId;
        var initPosScn = eventData.position;
        initPosScn.x *= G.screenXMul;
        initPosScn.y *= G.screenYMul;
        touchStartPos = initPosScn;
        touchCurrPos = initPosScn;
        touchFlowPos = Vector2.zero;
        moveDir = Vector3.zero;
    }
    public override void OnPointerUp(PointerEventData eventData) {
        if (eventData.pointerId == -1) eventData.pointerId = 255;
        if (curTouch != eventData.pointerId) {
            return;
        }

        RestorePanelPos();
        pipkaTargetPos = Vector2.zero;
        curTouch = -1;
        moveDir = Vector3.zero;
    }
    public override void OnDrag(PointerEventData eventData) {
        if (eventData.pointerId == -1) eventData.pointerId = 255;
        if (curTouch != eventData.pointerId) {
            return;
        }
        var currPosScn = eventData.position;
        currPosScn.x *= G.screenXMul;
        currPosScn.y *= G.screenYMul;
        touchCurrPos = currPosScn;
    }

    void Update() {
        moveDir = Vector3.zero;
        moveThrottle = 0;
        var keyboardInput = new Vector3(
                                Input.GetAxis("Horizontal") + Input.GetAxis("DPad X"),
                                0,
                                Input.GetAxis("Vertical") + Input.GetAxis("DPad Y"));

        // Each axis pair is summed, so a component can reach 2. The throttle is the magnitude
        // clamped to 1, and the direction is normalized. Example: W and D give (1, 0, 1),
        // magnitude about 1.41, throttle 1, direction (0.71, 0, 0.71). The 0.01 floor keeps
        // near-zero noise from being normalized.
        if (keyboardInput.magnitude > 0.01f) {
            moveThrottle += Mathf.Clamp(keyboardInput.magnitude, -1, 1);
            moveDir += keyboardInput.normalized;
        }

        SolvePipka();
    }
}
