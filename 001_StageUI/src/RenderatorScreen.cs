/*
 * Checks every frame for a press of F2 and calls the static Screenshot method in response.
 */
using UnityEngine;
using Object = UnityEngine.Object;

public class RenderatorScreen : MonoBehaviour
{
    [SerializeField] private string png_name;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F2))
        {
            Screenshot();
        }
    }

    static void Screenshot()
    {
    }
}
