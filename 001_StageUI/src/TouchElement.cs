/*
 * Reports presses on this element through OnChageState: true when a pointer goes down on it, false
 * when it comes up.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class TouchElement : MonoBehaviour, IPointerDownHandler , IPointerUpHandler {
    public event Action<bool> OnChageState;
    public void OnPointerDown(PointerEventData eventData) {
        this.OnChageState?.Invoke(true);
    }

    public void OnPointerUp(PointerEventData eventData) {
        this.OnChageState?.Invoke(false);
    }
}
