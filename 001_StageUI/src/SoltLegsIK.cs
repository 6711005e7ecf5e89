/*
 * Pins each foot to its own target transform by inverse kinematics. The position and rotation
 * weights are shared by both feet: 0 keeps the animated pose and 1 snaps the foot fully to its
 * target.
 */
using UnityEngine;

public class SoltLegsIK : MonoBehaviour
{

    public Animator animator;

    public Transform leftFootTarget;
    public Transform rightFootTarget;

    [Range(0, 1)]
    public float positionWeight;

    [Range(0, 1)]
    public float rotationWeight;

    /// <summary>
    /// Unity calls this only when an Animator layer has IK Pass enabled. Both feet are set on every
    /// such call.
    /// </summary>
    void OnAnimatorIK(int layerIndex)
    {
        animator.SetIKPosition(AvatarIKGoal.RightFoot, rightFootTarget.position);
        animator.SetIKRotation(AvatarIKGoal.RightFoot, rightFootTarget.rotation);
        animator.SetIKPositionWeight(AvatarIKGoal.RightFoot, positionWeight);
        animator.SetIKRotationWeight(AvatarIKGoal.RightFoot, rotationWeight);

        animator.SetIKPosition(AvatarIKGoal.LeftFoot, leftFootTarget.position);
        animator.SetIKRotation(AvatarIKGoal.LeftFoot, leftFootTarget.rotation);
        animator.SetIKPositionWeight(AvatarIKGoal.LeftFoot, positionWeight);
        animator.SetIKRotationWeight(AvatarIKGoal.LeftFoot, rotationWeight);
    }
}
