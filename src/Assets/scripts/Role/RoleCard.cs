/*
 * Handles one role card in the card-choice list, across a round trip through the game room.
 * Clicking the front of the card sends a player_choosed_card JSON message. When the server's reply
 * arrives, ReceiveCardHadChoosed shows a side label, locks the card and, one second later, hides
 * the list and raises the static _finishChoose event. Two static flags are shared by all cards.
 * Whichever setter makes both of them true calls EndMessageExcute on the map script.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;
public class RoleCard : MonoBehaviour
{
    public delegate void PlayerFinishChoose(ChessUnitKind chessUnitKind);
    /// <summary>
    /// This is static, so every card raises the same event and subscribers learn only the chosen
    /// kind, not which card sent it.
    /// </summary>
    public static event PlayerFinishChoose _finishChoose;
    public ChessUnitKind chessUnitKind;
    private static bool _hideRoleCardListEnd;
    private static bool _finishChooseEnd;
    public static bool HideRoleCardListEnd
    {
        get
        {
            return _hideRoleCardListEnd;
        }
        set
        {
            _hideRoleCardListEnd = value;
            // The order in which the two flags are set does not matter. The second one to become
            // true triggers the call.
            if (_finishChooseEnd && value)
            {
                GameDefaultManager.Instance._mapScript.EndMessageExcute();
            }
        }
    }

    public static bool FinishChooseEnd
    {
        get
        {
            return _finishChooseEnd;
        }
        set
        {
            _finishChooseEnd = value;
            if (_hideRoleCardListEnd && value)
            {
                
                GameDefaultManager.Instance._mapScript.EndMessageExcute();
            }
        }
    }

    void Start()
    {

    }
    /// <summary>
    /// 正面卡牌点击事件
    /// </summary>
    public void FrontCardChoosed()
    {
        SendPlayerChoosedCardMessage();
    }
    /// <summary>
    /// 接收到玩家选择的卡牌
    /// </summary>
    public void ReceiveCardHadChoosed()
    {
        Debug.Log("FrontCardChoosed " + this.gameObject.name);
        GameObject imageGO = transform.Find("front/Image").gameObject;
        imageGO.SetActive(true);
        // The CanvasGroup belongs to the parent, so all sibling cards stop taking clicks too.
        transform.parent.GetComponent<CanvasGroup>().blocksRaycasts = false;
        Text text = transform.Find("front/Image/Text").gameObject.GetComponent<Text>();
        // The label depends on day parity and round. On odd days, rounds 1 and 4 give the
        // detective label and rounds 2 and 3 give the Jack label. Even days swap these, so day 2
        // round 3 gives the detective label. Any other round leaves the text unchanged.
        if (GameDefaultManager.Instance.CurrentDay % 2 == 1)
        {
            switch (GameDefaultManager.Instance.CurrentRound)
            {
                case 1:
                case 4:
                    text.text = "<color=#3096f5ff>警探</color>";
                    break;
                case 2:
                case 3:
                    text.text = "<color=#3fe2b8ff>杰克</color>";
                    break;
            }
        }
        else
        {
            switch (GameDefaultManager.Instance.CurrentRound)
            {
                case 1:
                case 4:
                    text.text = "<color=#3fe2b8ff>杰克</color>";
                    break;
                case 2:
                case 3:
                    text.text = "<color=#3096f5ff>警探</color>";
                    break;
            }
        }
        // Invoke finds the method by its name string, so renaming ChoosedFinisedRemoveRoleCardList
        // breaks this call silently. The one-second delay keeps the label visible before the list
        // hides.
        Invoke("ChoosedFinisedRemoveRoleCardList", 1);
        Button button = transform.Find("front").gameObject.GetComponent<Button>();
        button.interactable = false;
    }


    /// <summary>
    /// 双方都收到选中的卡牌后的回调 移除显示卡牌列表
    /// </summary>
    public void ChoosedFinisedRemoveRoleCardList()
    {
        // The backing fields are written directly, so the property setters and their
        // EndMessageExcute call are skipped here.
        _hideRoleCardListEnd = false;
        _finishChooseEnd = false;
        UICardListController.Instance.HideRoleCardList();
        // The event is null when nothing has subscribed.
        if (_finishChoose != null)
        {
            _finishChoose(chessUnitKind);
        }
    }
    /// <summary>
    /// 背面部分牌按钮点击事件
    /// </summary>
    public void LeftCardChoosed()
    {
        Debug.Log(this.gameObject.name);
    }
    /// <summary>
    /// 发送玩家选择的卡牌消息
    /// </summary>
    private void SendPlayerChoosedCardMessage()
    {
        // Raycasts are turned off before the message is sent, so no second card can be picked
        // while waiting for the reply.
        transform.parent.GetComponent<CanvasGroup>().blocksRaycasts = false;
        string roomid = GlobalListener.Roomid;
        // The message is sent only when the room id differs from "defaultValue".
        if (roomid != "defaultValue")
        {
            JsonData jd = new JsonData();
            jd["msg_type"] = (int)GlobalListener.MsgType.gameCtrl;
            jd["action"] = "player_choosed_card";
            jd["room_id"] = roomid;
            jd["userid"] = GlobalListener.Instance.UserModel.userid;
            // The kind is sent as its integer enum value, so the receiving side must use the same
            // enum ordering.
            jd["player_choosed_card"] = (int)chessUnitKind;
            string jsonStr = JsonMapper.ToJson(jd);
            Debug.Log("Player_choosed_card jsonStr " + jsonStr);
            GameDefaultManager.room.sendMessage(jsonStr);
        }
    }
    /// <summary>
    /// 重置卡牌身份
    /// </summary>
    /// <param name="isJack"></param>
    public void ResetRoleCard(int isJack)
    {
        Debug.Log("ResetRoleCard " + this.gameObject.name);
        GameObject imageGO = transform.Find("front/Image").gameObject;
        imageGO.SetActive(true);
        Text text = transform.Find("front/Image/Text").gameObject.GetComponent<Text>();
        // Any value other than 0 or 1 leaves the text as it was. The image is still shown and the
        // button is still disabled.
        switch (isJack)
        {
            case 0:
                text.text = "<color=#3096f5ff>警探</color>";
                break;
            case 1:
                text.text = "<color=#3fe2b8ff>杰克</color>";
                break;
        }
        Button button = transform.Find("front").gameObject.GetComponent<Button>();
        button.interactable = false;
    }
}
