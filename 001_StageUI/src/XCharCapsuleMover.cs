/*
 * Moves the player capsule through a CharacterController each frame and plays footstep and landing
 * sounds. Update handles the jump key, then _Mover, then footsteps. _Mover probes the ground with
 * a sphere cast, advances the jump, tracks fall speed in _carry._yspeed and slides down steep
 * slopes. It steers from MoveInput.moveDir turned by the XAimFPSInput.cursorOrient yaw, and
 * finally writes _onGround, which the footstep code reads in the same frame.
 */
using FMODUnity;
using UniRx;
using UnityEngine;

public class XCharCapsuleMover : MonoBehaviour {
    CharacterController _cctr;
    public XCharController _ccControl;
    float _moveSide;
    float _currSpeedInertia;
    [SerializeField] private float _dgMagMove;
    Vector3 moveDir = MoveInput.moveDir;

    void Awake() {
        _cctr = GetComponent<CharacterController>();
        _ccControl = gameObject.GetComponent<XCharController>();
    }

    float moveSpeed =>
        _ccControl._carry ?
            _ccControl._carry.ds.Speed * (Input.GetKey(KeyCode.LeftShift) ? 1.75f : 1) : 0f;

    Color32 _clrMove;

    void OnDrawGizmos() {
        var p = transform.position + Vector3.up * 0.1f;
        Gizmos.color = _clrMove;
        Gizmos.DrawLine(p, p + moveDir);
        Gizmos.color = Color.green;
        Gizmos.DrawLine(p, p + vslope * 5);
        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(p, p + grndNormal * 1);
    }

    [SerializeField] private float propInAirAccelMod = 0.05f;
    [SerializeField] private bool dev_DoGrav = true;
    [SerializeField] private bool dev_DoReverseAccel = true;
    [SerializeField] private float dev_AccelRun = 1;
    [SerializeField] private float dev_AccelStop = 1;

    [SerializeField] private Vector3 vslope;
    [SerializeField]private Vector3 grndNormal;

    [SerializeField] private float _runningDelay;
    [SerializeField] private float _runningStepDelay;
    [SerializeField] private float _runningTime;
    [SerializeField] private float _runningDoStep;
    private bool _lastStep;
    private bool _jumpBlockedBySlope;

    void Update() {
        if (_ccControl._carry == null) return;

        if (Input.GetKeyDown(KeyCode.Space)) {
            _Jump();
        }

        _Mover(Time.deltaTime);


        _runningDoStep += Time.deltaTime;
        if (_ccControl._carry._onGround.Value) {
            if (_runningTime > _runningDelay || _lastStep) {
                // The step interval is jittered by up to ±10%: a delay of 0.4 gives a threshold
                // between 0.36 and 0.44 seconds.
                if (_runningDoStep > _runningStepDelay*(1+0.1f*(Random.value*2-1))) {
                    _lastStep = false;
                    _runningDoStep = 0;
                    RuntimeManager.PlayOneShot("event:/foots_default", this.transform.position);
                }
            }
        }
    }

    [SerializeField]private float _propJumpPower;
    [SerializeField]float _propJumpTime;
    [SerializeField]float _jumpTime;
    [SerializeField]AnimationCurve _jumpCV;
    [SerializeField]bool isJump;
    float _lastYGround;

    void _Jump() {
        if (isJump) return;
        if (_jumpBlockedBySlope) return;
        isJump = true;
        _jumpTime = _propJumpTime;
    }

    [SerializeField]float devMaxJumpHeight;
    [SerializeField]bool devONGROUNDED;

    void _JumpUpdate() {
        if (transform.position.y > devMaxJumpHeight) {
            devMaxJumpHeight = transform.position.y;
        }
        if (isJump) {
            // A jump ends on ground contact only after 10% of its time has passed, so the ground
            // still under the feet at takeoff does not cancel it. With _propJumpTime 0.5, that is
            // after 0.05 s.
            if (devONGROUNDED && _jumpTime / _propJumpTime < 0.9f) {
                isJump = false;
                return;
            }
            _jumpTime -= Time.deltaTime;
            _cctr.Move(Vector3.up * _propJumpPower * Time.deltaTime);
        }
    }

    [SerializeField] float nMD;
    void _Mover(float dt) {
        if (_ccControl._carry == null) return;

        // The mask skips layers 2 (Ignore Raycast) and 7. The sphere starts 1 unit above the feet;
        // with radius 0.5 it sweeps 0.55, so its bottom reaches 0.05 below the feet.
        int layer = ~((1 << 2) | (1 << 7));
        devONGROUNDED = Physics.SphereCast(
            new Ray(transform.position + Vector3.up, Vector3.down),
             _cctr.radius, out var gh, 1.05f - _cctr.radius, layer);
        grndNormal = devONGROUNDED ? gh.normal : Vector3.up;
        if (devONGROUNDED) {
            _clrMove = Color.red;
        } else {
            _clrMove = Color.white;
            gh.normal = Vector3.up;
        }
        _JumpUpdate();

        if (devONGROUNDED) {
            // The fall height since the last grounded frame picks the landing sound; a fall of
            // over 3 units adds the hit sound.
            var delta_y = _lastYGround - transform.position.y;
            if (delta_y > 0.5f && delta_y < 1f) {
                RuntimeManager.PlayOneShot("event:/landing", transform.position);
            } else if (delta_y > 1f && delta_y < 3) {
                RuntimeManager.PlayOneShot("event:/landing", transform.position);
            } else if (_lastYGround - transform.position.y > 3f) {
                RuntimeManager.PlayOneShot("event:/landing", transform.position);
                RuntimeManager.PlayOneShot("event:/landing_hit", transform.position);
            }

            _ccControl._carry._yspeed.Value = 0;
            _ccControl._carry._flyTime.Value = 0;
            _lastYGround = transform.position.y;
        } else {
            // In the air, fall speed grows by 13 per second each second and is applied below along
            // vslope.
            _ccControl._carry._yspeed.Value += 13 * dt;
            _ccControl._carry._flyTime.Value += dt;
        }

        _jumpBlockedBySlope = false;
        // A normal with y under 0.6 means a slope steeper than about 53 degrees. The double cross
        // product points straight downhill along the surface, so the body slides, jumping is
        // blocked, fall speed builds and steering is cut to 1%.
        if (devONGROUNDED && gh.normal.y < 0.6f) {
            var rotateVec = Vector3.Cross(Vector3.up, gh.normal);
            vslope = Vector3.Cross(rotateVec, gh.normal);
            _cctr.Move(4f * vslope * dt);
            moveDir.y = 0;
            _jumpBlockedBySlope = true;
            _ccControl._carry._yspeed.Value += 13 * dt;
        } else {
            vslope = Vector3.down;
        }

        if (MoveInput.moveDir != Vector3.zero) {
            _runningTime = Mathf.Clamp01(_runningTime + dt);
            var targetMoveDir = Quaternion.AngleAxis(XAimFPSInput.cursorOrient, Vector3.up) * MoveInput.moveDir.normalized;
            // Turns the input by the camera yaw, then tilts it into the ground plane so walking
            // follows slopes.
            var slopeMoveDir = Quaternion.FromToRotation(Vector3.up, gh.normal) * Quaternion.FromToRotation(Vector3.forward, targetMoveDir) * Vector3.forward;

            if (devONGROUNDED) {
                moveDir = slopeMoveDir;
            }
            else {
                // In the air, steering eases toward the target, and in this branch the rate always
                // uses propInAirAccelMod. Example: with _runningTime 1 and the field defaults 1
                // and 0.05, the direction shifts by 0.05 per second.
                moveDir = Vector3.MoveTowards(moveDir, slopeMoveDir, (Mathf.Sqrt(_runningTime) * 0.8f + 0.2f) * dev_AccelRun * (devONGROUNDED ? 1 : propInAirAccelMod) * dt);
            }
        } else {
            // _runningTime ramps from 0 to 1 over a second of input and drops five times faster
            // without it.
            _runningTime = Mathf.Clamp01(_runningTime - 5f * dt);
            moveDir = Vector3.MoveTowards(moveDir, Vector3.zero, dev_AccelStop * (devONGROUNDED ? 1 : propInAirAccelMod) * dt);
        }

        if (_jumpBlockedBySlope) {
            moveDir *= 0.01f;
        }

        var vel = moveSpeed * moveDir * dt;

        _cctr.Move(vel);
        _cctr.Move((dev_DoGrav? 1: 0) * vslope * _ccControl._carry._yspeed.Value * dt);

        _ccControl._carry._onGround.Value = devONGROUNDED;
        _dgMagMove = (moveSpeed * moveDir).magnitude;
    }
}
