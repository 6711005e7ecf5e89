/*
 * Predicts when two bodies moving at constant velocity first come within the sum of their radii on
 * the XZ plane. It runs every frame, in edit mode too. Update reads this object and B each frame,
 * storing their positions, velocities and the contact time tq that OnDrawGizmos then draws. The
 * gizmo line turns red when contact is predicted.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CrossTest : MonoBehaviour
{

    private class _Solver
    {
        public float fi;
        public Vector3 currPos = Vector3.zero;
        public Vector3 prevPos = Vector3.zero;
        public Vector3 speed = Vector3.zero;
        public Vector3 accel = Vector3.zero;
        public Vector3 fr = Vector3.zero;
    }

    public Transform B;
    public float aspeed;
    public float ar;
    private Vector3 a;
    private Vector3 av;

    public float bspeed;
    public float br;
    private Vector3 b;
    private Vector3 bv;

    private _Solver slvA = new _Solver();
    private _Solver slvB = new _Solver();

    private float tq = 0;

    private bool isCollide = false;

    void Start()
    {
    }

    /// <summary>
    /// Steps time by 0.05 from 0 and returns the first step at which the 3D distance between the
    /// moving points grows, which is just past their closest approach. If the distance keeps
    /// shrinking, the loop stops once i passes 3, at about 3.05.
    /// </summary>
    float Solver()
    {
        float i = 0f;
        float min = (a - b).magnitude;

        while (true)
        {
            var v1 = a + (i * av);
            var v2 = b + (i * bv);

            var curr = (v1 - v2).magnitude;

            if (curr > min)
            {
                return i;
            }

            min = curr;
            i += 0.05f;

            if (i > 3)
            {
                break;
            }
        }

        return i;
    }

    void SolverReset()
    {
        slvA.currPos = transform.position;
        slvA.speed = transform.forward * aspeed;

        slvB.currPos = B.position;
        slvB.speed = B.forward * bspeed;
    }

    /// <summary>
    /// Advances the solver's position by one explicit step of speed*dt and returns the new
    /// position.
    /// </summary>
    Vector3 SolvePos(_Solver s, float dt)
    {
        s.currPos += s.speed * dt;
        return s.currPos;
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawLine(a, a + av);
        Gizmos.DrawLine(b, b + bv);

        if (isCollide)
        {
            Gizmos.color = Color.red;
        }

        // These show where each body will be at tq; when tq is 0 they sit at the current
        // positions.
        Gizmos.DrawLine(a + (av * tq), b + (bv * tq));
        Gizmos.DrawWireSphere(a + (av * tq), ar);
        Gizmos.DrawWireSphere(b + (bv * tq), br);
        Gizmos.color = Color.white;
    }

    void Update()
    {
        a = transform.position;
        av = transform.forward * aspeed;
        b = B.position;
        bv = B.forward * bspeed;

        // A and C give the XZ offset from b to a, and Q and D the relative XZ velocity. The
        // squared gap at time t is (A+Qt)²+(C+Dt)², so setting it equal to (ar+br)² gives
        // a1·t²+b1·t+c1=0.
        var A = a.x - b.x;
        var Q = av.x - bv.x;
        var C = a.z - b.z;
        var D = av.z - bv.z;

        var a1 = Q * Q + D * D;
        var b1 = 2 * (Q * A + D * C);
        var c1 = A * A + C * C - (ar + br) * (ar + br);
        var dis = b1 * b1 - 4 * a1 * c1;

        // Equal XZ velocities make a1 zero, so the gap never changes and only the present XZ
        // distance decides (c1 < 0).
        if (a1 == 0)
        {
            tq = 0;
            if (c1 < 0)
            {
                isCollide = true;
                return;
            }

            isCollide = false;
            return;
        }
        // Example: a starts at the origin moving +x at speed 1, b is still at x=10, and both radii
        // are 1. That gives a1=1, b1=-20, c1=96 and dis=16, so the roots are 12 and 8 and tq=8.
        if (dis > 0)
        {
            isCollide = true;
            dis = Mathf.Sqrt(dis);
            var s1 = (-b1 + dis) / (2 * a1);
            var s2 = (-b1 - dis) / (2 * a1);

            // With a1 positive, s1 is the larger root, so both roots are negative only when the
            // whole contact window is already past.
            if (s1 < 0 && s2 < 0)
            {
                isCollide = false;
                tq = 0;
                return;
            }
            else if (s1 < 0)
            {
                s1 = 0;
            }
            else if (s2 < 0)
            {
                s2 = 0;
            }

            if (s1 < s2)
            {
                tq = s1;
                return;
            }

            tq = s2;
            return;
        }

        // When dis is zero or negative, the circles never come closer than the sum of the radii,
        // and an exact touch is not counted.
        isCollide = false;
        tq = 0;
    }
}
