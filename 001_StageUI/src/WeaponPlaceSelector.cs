/*
 * Hooks a character's hands to this object's hand handlers. It looks up the left and right hand
 * bones under the root and points source 0 of the first match's aim constraint at the matching
 * handler, with full weight. A bone that is not found is skipped, and that hand is left as it was.
 */
using UnityEngine;

public class WeaponPlaceSelector : MonoBehaviour
{
    [SerializeField]
    Transform _inHandsPivot;
    [SerializeField]
    Transform leftHandHandler;
    [SerializeField]
    Transform rightHandHandler;

    UPlayer _xchar;

    Vector3 _smoothAimPoint;
    Vector3 _goalForward;
    Vector3 _hitPoint;

    [ContextMenu("FindAndAttach")]
    public void FindAndAttachHands(UPlayer xchar)
    {
      var leftBone = transform.root.gameObject.FindChildByTagRecursion("LeftHandBone");
      if (leftBone.Length > 0)
      { 
        var s1 = new UnityEngine.Animations.ConstraintSource();
        s1.sourceTransform = leftHandHandler;
        s1.weight = 1;
        leftBone[0].GetComponent<UnityEngine.Animations.AimConstraint>().SetSource(0, s1);
      }

      var rightBone = transform.root.gameObject.FindChildByTagRecursion("RightHandBone");
      if (rightBone.Length > 0)
      {
        var s2 = new UnityEngine.Animations.ConstraintSource();
        s2.sourceTransform = rightHandHandler;
        s2.weight = 1;       
        rightBone[0].GetComponent<UnityEngine.Animations.AimConstraint>().SetSource(0, s2);
      }

      // The character is stored even when no bones were found.
      _xchar = xchar; 
    }
    void _xchar_onChangeAimPoint(Vector3 a)
    {
    }    
}
