using UnityEngine;


public class WaitingRoomController : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {


    }
    // Update is called once per frame
    void Update()
    {

    }
    /// <summary>
    /// Application.Quit has no effect inside the editor.
    /// </summary>
    public void OnClosedClicked()
    {
        Application.Quit();
    }

}
