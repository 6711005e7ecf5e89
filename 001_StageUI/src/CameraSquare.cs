/*
 * Narrows the camera viewport on landscape screens and centres it, and restores the full width on
 * portrait or square screens. It recomputes the viewport every frame, in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraSquare : MonoBehaviour
{

    private Camera _cam;

    void Start()
    {
        _cam = GetComponent<Camera>();
    }

    private void CorrectIt()
    {

        float ratio = (float)Screen.height/Screen.width;
        
        if (ratio < 1)
        {
            var rt= _cam.rect;
            // For example, a 1920x1080 screen gives ratio 0.5625, so width is 0.5625*4/2.85 ≈
            // 0.789 and x is (1-0.789)*0.5 ≈ 0.105.
            rt.width = ratio * 4f / 2.85f;
            rt.x = (1 - rt.width) * .5f;
            _cam.rect = rt;
        }
        else
        {
            var rt= _cam.rect;
            rt.width = 1;
            rt.x = 0;
            _cam.rect = rt;
        }
    }
    void Update()
    {
        CorrectIt();
    }
}
