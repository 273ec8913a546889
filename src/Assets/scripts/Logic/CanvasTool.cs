using UnityEngine;
using UnityEngine.UI;

public class CanvasTool : MonoBehaviour {
    void Awake()
    {
        if (UIControllerConst.IsFullScreenDevice)
        {
            Debug.Log("屏宽比大于1334/750");
            // Wider than 1334/750: scale by height (1f). Needs a CanvasScaler on this object.
            this.transform.GetComponent<CanvasScaler>().matchWidthOrHeight = 1f;
        }
    }
    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
