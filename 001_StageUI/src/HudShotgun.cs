/*
 * Holds a shell counter and heat bar; _OnHeatBar sets the bar's x scale to val and tints it from
 * the gradient at val.
 */
using UnityEngine;
using UnityEngine.UI;

public class HudShotgun : MonoBehaviour
{
    [SerializeField] Text shellCounter;
    public Gradient heatColor;
    public Image heatBar;

    public void Init()
    {

    }

    void _OnHeatBar(float val)
    {
        Vector3 scaleHeat = heatBar.transform.localScale;
        scaleHeat.x = val;
        heatBar.transform.localScale = scaleHeat;
        heatBar.color = heatColor.Evaluate(val);
    }
}
