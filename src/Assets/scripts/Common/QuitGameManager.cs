/*
 * Disconnects the global client when Escape is pressed, which Unity also reports for Android's
 * back button, and again when the application quits.
 */
using UnityEngine;

public class QuitGameManager : MonoBehaviour
{


    public QuitGameManager()
    {

    }

    void Start()
    {
    }


    void Update()
    {

     
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Debug.Log("disConnect");
            GlobalListener.Instance.client.disConnect();
        }
    }

    private void OnApplicationQuit()
    {
        GlobalListener.Instance.client.disConnect();
    }

}
