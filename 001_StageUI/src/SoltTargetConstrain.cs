using UnityEngine;

public class SoltTargetConstrain : MonoBehaviour
{
    [SerializeField] private Transform targetConstrain;

    private Vector3 offset;


    // Use this for initialization
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
    }
}
