/*
 * Singleton HUD panel for interaction texts: zone title, item status, item action, belt status and
 * a use-progress arc. Each text setter writes its text and shows the text's parent only for a
 * non-empty message, so passing "" hides that panel. Awake registers Inst and clears every panel,
 * so callers must reach it after Awake.
 */
using UnityEngine;
using UnityEngine.UI;

using ThisOtherThing.UI.Shapes;

public class HudInteractive : GModel
{
    [SerializeField] Text txtPickupActions;
    [SerializeField] Text txtInteractionZone;
    [SerializeField] Text txtItemActions;
    [SerializeField] Text txtItemState;
    [SerializeField] Text txtItemUsing;
    [SerializeField] Arc fillerItemUsing;
    public static HudInteractive Inst { get; private set; }

    public void SetInteractionZoneTitle(string msg)
    {
        txtInteractionZone.text = msg;
        txtInteractionZone.transform.parent.gameObject.SetActive(msg != "");
    }

    public void SetItemStatus(string msg)
    {
        txtItemState.text = msg;
        txtItemState.transform.parent.gameObject.SetActive(msg != "");
    }

    public void SetItemAction(string msg)
    {
        txtItemActions.text = msg;
        txtItemActions.transform.parent.gameObject.SetActive(msg != "");
    }

    public void SetBeltStatus(string msg)
    {
        txtPickupActions.text = msg;
        txtPickupActions.transform.parent.gameObject.SetActive(msg != "");
    }

    public void SetUseStatus(string msg, float val01)
    {
        // The arc length is clamped to 0..1, e.g. 1.4 becomes 1, and is zero for an empty message;
        // this setter never hides a panel.
        val01 = Mathf.Clamp01(val01);
        txtItemUsing.text = msg;
        fillerItemUsing.ArcProperties.Length = val01;
        if (msg == "") fillerItemUsing.ArcProperties.Length = 0;
        // Marks the arc for redraw so the new length shows.
        fillerItemUsing.SetAllDirty();
    }

    void Awake()
    {
        Inst = this;


        SetInteractionZoneTitle("");
        SetItemStatus("");
        SetItemAction("");
        SetBeltStatus("");
        SetUseStatus("", 0f);
    }


}
