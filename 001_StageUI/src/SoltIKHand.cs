/*
 * On each animator IK pass, sets both hands by inverse kinematics around one shared target. The
 * hands are spread along this object's right axis and take the target's rotation. handDist sets
 * the gap, and the two weights blend between the animated pose at 0 and the goal at 1.
 */
using UnityEngine;

public class SoltIKHand : MonoBehaviour
{

    public Animator animator;

    private Transform _handTarget;

    public float handDist = 0f;

    [Range(0, 1)]
    public float handPositionWeight;

    [Range(0, 1)]
    public float handRotationWeight;



    void Start()
    {
    }

    void OnAnimatorIK(int layerIndex)
    {

        // Example: handDist 0.4 puts the hands 0.4 apart, each 0.2 from the target, with the left
        // hand toward -right and the right hand toward +right.
        animator.SetIKPosition(AvatarIKGoal.LeftHand, _handTarget.position-(transform.right*.5f*handDist));
        animator.SetIKRotation(AvatarIKGoal.LeftHand, _handTarget.rotation);
        animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, handPositionWeight);
        animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, handRotationWeight);

        animator.SetIKPosition(AvatarIKGoal.RightHand, _handTarget.position+transform.right*.5f*handDist );
        animator.SetIKRotation(AvatarIKGoal.RightHand, _handTarget.rotation);
        animator.SetIKPositionWeight(AvatarIKGoal.RightHand, handPositionWeight);
        animator.SetIKRotationWeight(AvatarIKGoal.RightHand, handRotationWeight);
    }
}
