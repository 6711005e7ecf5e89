/*
 * Hidden toggle for the debug console, worked by rapid clicks on a button.
 */
using UnityEngine;
using UnityEngine.UI;
using static BroadCastMsg;

public class LogVisible : MonoBehaviour {
    private bool dlog_vis = false;
    private float lastClickTime = 0.0f;
    private int count = 0;
   
    private void Start() {
        GetComponent<Button>().onClick.AddListener(
            () => {
                if (Time.time - lastClickTime < 1.0f) {
                    count++;
                } else {
                    count = 0;
                }
                lastClickTime = Time.time;
                // Each click within one second of the previous one raises count, and a slower
                // click resets it to 0. The third quick click in a row therefore flips visibility
                // and fires ConsoleActivate, and every further quick click flips it again.
                if (count > 1) {
                    dlog_vis = !dlog_vis;
                    Eve.ConsoleActivate.FireEvent(dlog_vis);
                }
            }
        );
    }
}
