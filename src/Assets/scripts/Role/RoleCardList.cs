using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// 主角卡牌列表
/// </summary>
public class RoleCardList : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    /// <summary>
    /// 根据接收到的命令改变选卡牌选择区提示文本
    /// </summary>
    /// <param name="cmd"></param>
    public void ChangeTitleWithCMD(CMD cmd)
    {
        // Sets the choice area's title from a CMD and switches whether the CardList accepts
        // clicks. Only system_allocation_card turns clicks off; every other listed command turns
        // them on. A CMD not listed changes neither the title nor the clicks. Both methods look up
        // their children by path on every call, so "Title/Text" and "CardList" must exist under
        // this object.
        Text titleText = transform.Find("Title/Text").gameObject.GetComponent<Text>();
        switch (cmd)
        {
            case CMD.jack_choose_card:
                titleText.text = "杰克方请随机抽取一张牌，决定杰克的真实身份";
                SetCardListBlocksRaycasts(true);
                break;
            case CMD.system_allocation_card:
                titleText.text = "系统正在随机选择四张卡牌...";
                SetCardListBlocksRaycasts(false);
                break;
            case CMD.detective_choose_firstcard:
                titleText.text = "警探方请选择一张要执行动作的角色";
                SetCardListBlocksRaycasts(true);
                break;
            case CMD.detective_choose_secondcard:
                titleText.text = "警探方请选择一张要执行动作的角色";
                SetCardListBlocksRaycasts(true);
                break;
            case CMD.jack_choose_firstcard:
                titleText.text = "杰克方请选择一张要执行动作的角色";
                SetCardListBlocksRaycasts(true);
                break;
            case CMD.jack_choose_secondcard:
                titleText.text = "杰克方请选择一张要执行动作的角色";
                SetCardListBlocksRaycasts(true);
                break;
        }
    }

    public void SetCardListBlocksRaycasts(bool blocksRaycasts)
    {
        transform.Find("CardList").GetComponent<CanvasGroup>().blocksRaycasts = blocksRaycasts;
    }
}
