/*
 * Logs clicks on the face-up side of an identity card; the click does nothing else.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class InnocentCardFront : MonoBehaviour {
	void Start () {
		Button button = gameObject.GetComponent<Button>();
        //绑定按钮单击事件
        button.onClick.AddListener(delegate ()
        {
            Debug.Log("InnocentCardFront Click");
        });
	}

	void Update () {
	}
}
