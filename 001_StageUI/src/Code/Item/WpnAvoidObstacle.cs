/*
 * Keeps a weapon from clipping into geometry. Each physics step casts a 0.1-radius sphere from
 * avoidPoint along its forward, up to gmax, against layer mask 1024, and turns the hit distance
 * into lrp from 0 to 1, where 1 means clear. Each frame gunRoot eases toward obstacleGoal's local
 * position and toward scaleMin in z as lrp falls.
 */
using UnityEngine;
 
namespace Code.Item
{
    [ExecuteInEditMode]
    public class WpnAvoidObstacle : MonoBehaviour {
 
        public Transform gunRoot;
        public Transform obstacleGoal;
        public Transform avoidPoint;
        public float lrp;
        public float gmin;
        public float gmax = 1f;
        public float scaleMin = 1f;
        
        void FixedUpdate()
        {
            Vector3 avoid = avoidPoint.position;
            RaycastHit hit;
            float dis = gmax;
            float r = 0.1f;
            lrp = 1;
            if (Physics.SphereCast(new Ray(avoid,avoidPoint.forward), r, out hit, dis, 1024))
            {
                // Maps gmin..gmax to 0..1, so gmin 0.2, gmax 1 and a hit at 0.6 give 0.5; gmax
                // must exceed gmin.
                lrp = (Mathf.Clamp(hit.distance, gmin, gmax)-gmin)/(gmax-gmin);
            }
        }
 
        void Update()
        {
            Vector3 avoid = Vector3.Lerp(obstacleGoal.localPosition, Vector3.zero ,lrp);
            gunRoot.transform.localPosition = Vector3.Lerp(gunRoot.transform.localPosition, avoid, 10 * Time.deltaTime);
 
            Vector3 avoidScale = Vector3.one;
            avoidScale.z = Mathf.Lerp(scaleMin, 1, lrp);
            gunRoot.transform.localScale = Vector3.Lerp(gunRoot.transform.localScale, avoidScale, 10 * Time.deltaTime);

        }
    }
}
