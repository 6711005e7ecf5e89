using UnityEngine;

public class SimpleParentConstrain : MonoBehaviour
{

    public Transform parent;

    // Update is called once per frame
    void Update()
    {
        // Copies world position and rotation, not scale. With no parent, the object stays put.
        if (parent)
        {

            transform.position = parent.position;
            transform.rotation = parent.rotation;
        }
    }
}
