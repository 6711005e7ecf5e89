/*
 * Keeps this object visible only while the aim input's fixed-camera flag is true, until it is
 * destroyed.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class HudCursorApple : MonoBehaviour
{
    void Start()
    {
        XAimFPSInput.Inst.fixCameraActive
            .Subscribe(x =>
            {
                gameObject.SetActive(x);
            })
            .AddTo(this);
    }

}
