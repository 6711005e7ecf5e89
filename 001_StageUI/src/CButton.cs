/*
 * Wraps a UI Button with a title, a lock icon and three background sprites. Awake adds a single
 * click listener. That listener plays the click event only while the button is unlocked, but it
 * forwards to onClick subscribers every time. Awake then applies the lock state set in the
 * inspector, and an unlocked high-priority button starts with the green sprite. MakeLocked and
 * MakeInteractable both set Button.interactable and change the title's alpha.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CButton : GModel {
    [SerializeField] Image mainImage;
    [SerializeField] Sprite mainSprite, greenSprite, redSprite;
    [SerializeField] Transform lockIco;
    [SerializeField] TMP_Text btnTitleTMP;
    public bool isLocked, isHiPriority;

    public event Action onClick;
    public void Awake() {
        GetComponent<Button>().onClick.AddListener(
            () => {
                if (!isLocked) {
                    Eve.UI.ButtonClick.FireEvent();
                }
                // Subscribers are called even for a locked button, though MakeLocked also makes a
                // locked button non-interactable.
                onClick?.Invoke();
            }
        );

        MakeLocked(isLocked);

        if (!isLocked && isHiPriority) {
            MakeGreen();
        }
    }

    public string GetTitle() {
        return btnTitleTMP.text;
    }

    public void SetTitle(string title) {
        btnTitleTMP.text = title;
    }

    public void SetTitle2Default() {
    }

    public void MakeIdle() {
        mainImage.sprite = mainSprite;
    }

    public void MakeRed() {
        mainImage.sprite = redSprite;
    }

    public void MakeGreen() {
        mainImage.sprite = greenSprite;
    }

    public void MakeInteractable(bool isInteract) {
        // The early return stops repeated calls from compounding the alpha change: a fully opaque
        // title goes from 1 to 0.5 when disabled and back to 1 when re-enabled.
        if (GetComponent<Button>().interactable == isInteract) {
            return;
        }

        GetComponent<Button>().interactable = isInteract;

        var fa = btnTitleTMP.color;
        fa.a *= isInteract ? 2f : 0.5f;

        btnTitleTMP.color = fa;
    }

    public void MakeLocked(bool isLocked) {
        this.isLocked   = isLocked;
        lockIco.gameObject.SetActive(isLocked);
        GetComponent<Button>().interactable = !this.isLocked;

        var fa = btnTitleTMP.color;
        // Unlocking stops at full alpha, so a later lock dims the title.
        fa.a = Mathf.Min(1f, fa.a + (this.isLocked ? -0.5f : 0.5f));
        
        btnTitleTMP.color = fa;
    }
}
