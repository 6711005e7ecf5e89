/*
 * Spins the object about targetVector at speed degrees per second. IsWorldSpace chooses between
 * world and local axes.
 */
using UnityEngine;

public class SimpleRotator : MonoBehaviour
{
    public float speed = 0.2f;

    public Vector3 targetVector;

    public bool IsWorldSpace = true;

    // Update is called once per frame
    void Update()
    {
        transform.Rotate(targetVector, speed * Time.deltaTime, IsWorldSpace ? Space.World : Space.Self);
    }
}
