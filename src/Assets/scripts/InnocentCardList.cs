/*
 * Builds and controls the identity-card list. AddInnocentCard fills the CardList child with one
 * face-down card per kind in RoleChessList. ChangeTitleWithCMD sets the prompt text and whether
 * the list accepts clicks, and RemoveChooseCard deletes a card by its kind name.
 */
using UnityEngine;
using UnityEngine.UI;

public class InnocentCardList : MonoBehaviour {
	void Awake () {
		
	}
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	//初始化卡片的信息并显示
	public void AddInnocentCard(){
		//先移除已有的card
		for (int i = 0; i < transform.Find("CardList").childCount; i++)
		{
			// Destroy is deferred to the end of the frame, so childCount and the child indexes
			// stay stable while this loop runs. The old cards remain children until then.
			Destroy(transform.Find("CardList").GetChild(i).gameObject);
		}
		//运用人物角色身份列表为列表添加卡片
		foreach (ChessUnitKind chessUnitKind in GameDefaultManager.Instance.RoleChessList)
		{
			//找到卡片预制体克隆出名字对映的卡片
			string innocentName = chessUnitKind.ToString();
			// The prefab is looked up by the enum name, and each clone is renamed to that name so
			// RemoveChooseCard can find it under CardList.
			GameObject roleCardPrefab = GameResourcesManager.GetInnocentCardPrefab(innocentName);
			GameObject innocentCardClone = Instantiate(roleCardPrefab);
			//更改属性的父子关系
			innocentCardClone.transform.SetParent(transform.Find("CardList"),false);
			//更改游戏物体名字
			innocentCardClone.name = innocentName;
			//找到游戏物体的正面卡片和反面卡片
			GameObject frontObj = innocentCardClone.transform.Find("front").gameObject;
			GameObject backObj = innocentCardClone.transform.Find("back").gameObject;
			//禁用正面卡片激活反面卡片
			frontObj.SetActive(false);
			// Cards start face down, with only the back clickable.
			backObj.SetActive(true);
			//反面卡片可以点击 正面卡片不可以点击
			Button backButton = backObj.GetComponent<Button> ();
			backButton.interactable = true;
			Button frontButton = frontObj.GetComponent<Button> ();
			frontButton.interactable = false;
		}
	}

	/// <summary>
	/// 更改棋子类型的卡片文字
	/// </summary>
	public void ChangeTitleWithCMD(CMD cmd){
		Text titletext = transform.Find("Title/Text").gameObject.GetComponent<Text>();
		//根据类型更改标题文字
		switch (cmd)
		{
			case CMD.jack_choose_card:
				// On jack_choose_card only the Jack side may click, while the opponent sees a
				// waiting text and a blocked list. holmes_choose_innocent opens the list whatever
				// the role, and any other command leaves the title and list unchanged.
				if(GameDefaultManager.Instance._roleKind == RoleKind.Jack)
				{
					titletext.GetComponent<Text>().text = "杰克方请随机抽取一张牌，决定杰克的真实身份";
					SetCardListBlocksRaycasts(true);
				}else{
					titletext.GetComponent<Text>().text = "对手正在选择中......";
					SetCardListBlocksRaycasts(false);
				}
			break;
			case CMD.holmes_choose_innocent:
			titletext.GetComponent<Text>().text = "夏洛克从不在场证明中随机抽取一张牌，排除掉一个嫌疑人";
			SetCardListBlocksRaycasts(true);
			break;
		}
	}

	//改变卡片列表是否可以点击
	public void SetCardListBlocksRaycasts(bool blocksRaycasts){
		transform.Find("CardList").gameObject.GetComponent<CanvasGroup>().blocksRaycasts = blocksRaycasts;
	}

	//移除卡片列表中已选择的
	public void RemoveChooseCard(ChessUnitKind chessUnitKind){
		if(transform.Find("CardList/"+ chessUnitKind.ToString()) != null){
			Destroy(transform.Find("CardList/"+ chessUnitKind.ToString()).gameObject);
		}
	}
}
