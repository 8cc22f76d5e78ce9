/*
 * Holds one flag per plane part, isAttached, which starts true.
 */
using UnityEngine;

public class PlaneCollisionController : MonoBehaviour
{
    public bool isAttached = true;
}
