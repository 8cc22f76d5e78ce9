using UnityEngine;
using UnityEngine.Networking;

public class PlaneController : NetworkBehaviour
{
    // the plane's parts, each on a GameObject with a PlaneCollisionController
    public Transform eL;
    public Transform body;
    public Transform propellorTR;
    public Transform wing;
    public Transform rudder;
}
