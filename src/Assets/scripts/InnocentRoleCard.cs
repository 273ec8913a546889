using UnityEngine;

public class InnocentRoleCard : MonoBehaviour {
	public ChessUnitKind chessUnitKind;
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	/// <summary>
	/// 选择卡片后发生的变化(反过来正身份的角色卡展示)
	/// </summary>
	public void BackCardChoosed(){
		// transform.parent here is the same CardList whose CanvasGroup InnocentCardBack blocks on
		// click.
		Debug.Log("InnocentRoleCard/BackCardChoosed");
		GameObject frontObj = transform.Find("front").gameObject;
		GameObject backObj = transform.Find("back").gameObject;
		//改变显示状态，不激活反面，激活正面
		frontObj.SetActive(true);
		backObj.SetActive(false);
		transform.parent.GetComponent<CanvasGroup>().blocksRaycasts = false;

	}
}
