/*
 * Handles a click on the face-down side of an identity card during card selection. The click
 * blocks further card clicks through the grandparent CanvasGroup. It then sends the card's
 * ChessUnitKind, read from the InnocentRoleCard on the parent, as a jack_choose_card or
 * holmes_choose_innocent message depending on the current Player_CMD. ReceiveChooseInnocentMessage
 * later turns the card face up for the local user and, for a detective's choice, drops that
 * suspect from the side list.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
public class InnocentCardBack : MonoBehaviour
{
	void Start () {
		Button button = gameObject.GetComponent<Button>();
        //绑定按钮单击事件
        button.onClick.AddListener(delegate ()
        {
			// Blocks clicks on the whole card list before sending, so only one choice is made.
			// This happens even when Player_CMD matches neither choice and nothing is sent.
			transform.parent.parent.GetComponent<CanvasGroup>().blocksRaycasts = false;
            Debug.Log("InnocentCardBack Click");
			//点击后 发送给对方选好的身份卡信息
			SendChooseInnocentMessage();
        });
	}

	void SendChooseInnocentMessage(){
		Transform innocentRoleTrans = transform.parent;
		ChessUnitKind select_innocent = innocentRoleTrans.GetComponent<InnocentRoleCard>().chessUnitKind;
		// Any other Player_CMD sends nothing, and both messages also need a room id other than
		// "defaultValue".
		if(GameDefaultManager.Instance.Player_CMD == CMD.jack_choose_card)
		{
			string roomid = GlobalListener.Roomid;
		    if (roomid != "defaultValue")
		    {
		        string jsonstr = LitJson.JsonMapper.ToJson(new LitJson.JsonData()
		        {
					["msg_type"] = (int)GlobalListener.MsgType.gameCtrl,
					["action"] = "jack_choose_card",
					["room_id"] = roomid,
					["userid"] = GlobalListener.Instance.UserModel.userid,
					["from_type"] = "app",
					["jack_choose_card"] = (int)select_innocent

		        });
				Debug.Log("jack_choose_card jsonStr = " + jsonstr);
		        GameDefaultManager.room.sendMessage(jsonstr);
				
		    }
		}else if(GameDefaultManager.Instance.Player_CMD == CMD.holmes_choose_innocent){
			string roomid = GlobalListener.Roomid;
			if (roomid != "defaultValue")
			{
				string jsonstr = LitJson.JsonMapper.ToJson(new LitJson.JsonData()
				{
					["msg_type"] = (int)GlobalListener.MsgType.gameCtrl,
					["action"] = "holmes_choose_innocent",
					["room_id"] = roomid,
					["userid"] = GlobalListener.Instance.UserModel.userid,
					["holmes_choose_innocent"] = (int)select_innocent,
					["from_type"] = "app"
				});
				Debug.Log("holmes_choose_innocent jsonStr = " + jsonstr);
				GameDefaultManager.room.sendMessage(jsonstr);
				
			}
		}
	}

	//收到选择信息后,渲染出选择的卡牌效果，反转出角色的卡牌
	public void ReceiveChooseInnocentMessage(string userid){
		// Reacts only when the message's userid is the local user's: the card shows its front and
		// this back object is hidden.
		if(userid == GlobalListener.Instance.UserModel.userid){
			Transform innocentRoleTrans = transform.parent;
			Transform frontTrans = innocentRoleTrans.Find("front");
			GameObject frontObj = frontTrans.gameObject;
			frontObj.SetActive(true);
			gameObject.SetActive(false);

			Transform scrollview_content = GameDefaultManager.Instance._mapScript._left_bar.Find("Suspect/SuspectList");
			ChessUnitKind selectCardInnocentName = innocentRoleTrans.GetComponent<InnocentRoleCard>().chessUnitKind;
			//如果为警探方，嫌疑人列表移除被选择的身份卡 利用name找到（卡列表的名字得特殊处理）
			if(GameDefaultManager.Instance.Player_CMD == CMD.holmes_choose_innocent && GameDefaultManager.Instance._roleKind == RoleKind.Detective)
			{
				Transform findRemoveTrans = scrollview_content.Find(selectCardInnocentName.ToString());
				if(findRemoveTrans != null){
					Destroy(findRemoveTrans.gameObject);
					Debug.Log("警探选择神探夏洛克从嫌疑人列表去除抽取的卡牌 " + selectCardInnocentName.ToString());
				}
				//改变警探方嫌疑人列表的人物图标为无名的图标
				GameDefaultManager.Instance._mapScript.ChangeChessPic(selectCardInnocentName);
			}
		}
	}

	void Update () {
	}
}
