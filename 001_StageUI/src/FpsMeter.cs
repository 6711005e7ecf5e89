/*
 * Shows in a UI text how many frames ran in each window of about one second of unscaled time, so
 * pausing or scaling game time does not change the reading.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class FpsMeter : MonoBehaviour
{
    [SerializeField] private Text txtFPS;
    
    private float refresh;

    private float nextTick;

    private int count = 0;

    // Use this for initialization
    void Start()
    {
        nextTick = Time.unscaledTime + 1f;
    }

    // Update is called once per frame
    void Update()
    {
        count++;

        if (nextTick < Time.unscaledTime)
        {
            txtFPS.text = count.ToString();
            // The next window starts from the current time rather than from the old deadline, so
            // each window overruns by up to one frame.
            nextTick = Time.unscaledTime + 1f;
            count = 0;
        }
    }
}
