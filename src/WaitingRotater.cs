/*
 * Turns the object by rotateSpeed degrees about its local forward axis on every physics step.
 */
using UnityEngine;
using UnityEngine.Networking;

public class WaitingRotater : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    void FixedUpdate()
    {
        transform.Rotate(Vector3.forward * rotateSpeed);

    }
    float rotateSpeed = -0.4f;
}
