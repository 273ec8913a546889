/*
 * Drives the card-list panels on the main game screen: a role card list that slides between an
 * on-screen origin and a hidden position, and an innocent card list that slides in, out, or away
 * with a reveal of the chosen card. Instance finds the panel under the top UI layer on first use
 * and caches its child lists. Most slides end by calling the map script's EndMessageExcute, which
 * hands control back to the game flow; role-list slides started from the two toggle buttons skip
 * that call. Click and playing flags shared by the button handlers and the tween callbacks stop a
 * second press from starting a clashing slide.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UICardListController : MonoBehaviour
{
    #region PublicDataStructure  --  公共数据结构

    #endregion

    #region PrivateDataStructure  --   私有数据结构

    #endregion

    #region PublicData  --  公共数据

    /// <summary>
    /// 自身单例
    /// </summary>
    public static UICardListController Instance // Es necesario usar propiedades para acceder a variables privadas desde otros scripts
    {
        // Looks the panel up by name under PanelTop, falling back to the "(Clone)" suffix Unity
        // gives instantiated copies, then caches both child lists and their scripts. The panel
        // must exist under one of the two names; otherwise temp stays null and the GetComponent
        // call throws.
        get
        {
            // Si la instancia (que es la variable _instance) no se encuentra
            if (_instance == null)
            {
                // Evitamos que en cualquier lugar se requiera de este script. 
                lock (lockHelper)
                {
                    // Volvemos a comprobar si la instancia es diferente de null
                    if (_instance == null)
                    {
                        // Le asignamos dentro al Panel de UI
                        var temp = PanelMainUIController.Instance.PanelTop.transform.Find("UICardListPanel");
                        if (temp == null)
                        {
                            temp = PanelMainUIController.Instance.PanelTop.transform.Find("UICardListPanel(Clone)");

                        }

                        _instance = temp.GetComponent<UICardListController>();
                        _instance._roleCardList = _instance.transform.Find("RoleCardList").gameObject;
                        _instance._roleCardListScript = _instance._roleCardList.GetComponent<RoleCardList>();
                        _instance._innocentCardList = _instance.transform.Find("InnocentCardList").gameObject;
                        _instance._innocentCardListScript = _instance._innocentCardList.GetComponent<InnocentCardList>();
                    }

                    return _instance;
                }
            }

            return _instance;
        }

    }
    /// <summary>
    /// These are public, but the Instance getter overwrites them on first access with the children
    /// named RoleCardList and InnocentCardList and their scripts.
    /// </summary>
    public GameObject _innocentCardList;
    public GameObject _roleCardList;
    public InnocentCardList _innocentCardListScript;
    public RoleCardList _roleCardListScript;
    /// <summary>
    /// Toggle buttons for the role list; ShowBtn and HideBtn switch them on or off and also move
    /// them between this panel and the mask panel.
    /// </summary>
    public Button _hideRoleCardListBtn;
    public Button _showRoleCardListBtn;
    #endregion

    #region PrivateData  --  私有数据



    private static readonly object lockHelper = new object();

    /// <summary>
    /// 单例的实现  
    /// </summary>
    private static UICardListController _instance;
    /// <summary>
    ///有时一个Button点击了两次  为了防止重复播放动画 增加的点击判断标识
    /// </summary>
    private bool _clickBtnToHide;
    /// <summary>
    ///有时一个Button点击了两次  为了防止重复播放动画 增加的点击判断标识
    /// </summary>
    private bool _clickBtnToShow;


    /// <summary>
    ///  Hide Position 隐藏时的位置
    /// </summary>
    private Vector3 _hidePosition;

    /// <summary>
    /// 防止正在播放时点击导致动画冲突的判断标识 播放中不能重新开始播放
    /// </summary>
    private bool _hideIsPlaying;

    /// <summary>
    /// 防止正在播放时点击导致动画冲突的判断标识 播放中不能重新开始播放
    /// </summary>
    private bool _showIsPlaying;


    #endregion

    #region PublicMethod  --  公共方法

    /// <summary>
    /// Registers the button handlers and records where the role list sits at startup as the hidden
    /// position that HideRoleCardList returns it to.
    /// </summary>
    void Start()
    {
        _hideRoleCardListBtn.onClick.AddListener(HideRoleCardListBtnClick);
        _showRoleCardListBtn.onClick.AddListener(ShowRoleCardListBtnClick);

        // Until Start runs, _hidePosition is zero, the same point ShowRoleCardList moves to, so a
        // hide before Start would see the list as already hidden.
        _hidePosition = _roleCardListScript.transform.localPosition;
    }

    /// <summary>
    /// Hide button handler. The click sound plays even when the press is ignored because a hide or
    /// show slide is running; otherwise it swaps which button is visible and marks the hide as
    /// user-started before sliding.
    /// </summary>
    private void HideRoleCardListBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
        if (_hideIsPlaying || _showIsPlaying)
        {
            return;
        }
        _hideRoleCardListBtn.gameObject.SetActive(false);
        _showRoleCardListBtn.gameObject.SetActive(true);

        _clickBtnToHide = true;
        HideRoleCardList();
    }
    /// <summary>
    /// Mirror of the hide handler; marking the show as user-started makes ShowRoleCardList's
    /// completion skip EndMessageExcute.
    /// </summary>
    private void ShowRoleCardListBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
        if (_hideIsPlaying || _showIsPlaying)
        {
            return;
        }

        _hideRoleCardListBtn.gameObject.SetActive(true);
        _showRoleCardListBtn.gameObject.SetActive(false);
        _clickBtnToShow = true;
        ShowRoleCardList();
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// 显示InnocentCardList无辜者列表
    /// </summary>
    public void ShowInnocentCardList()
    {
        // Slides the innocent list to its parent's origin over one second and resumes the game
        // flow when it arrives.
        _innocentCardList.transform.DOLocalMove(new Vector3(0, 0, 0), 1).OnComplete(() =>
          {
              GameDefaultManager.Instance._mapScript.EndMessageExcute();
          });
        Debug.Log("ShowInnocentCardList");
    }

    /// <summary>
    /// 隐藏InnocentCardList无辜者列表
    /// </summary>
    public void HideInnocentCardList()
    {
        // Moves the list 950 units below the origin, the same offset RemoveAnimationStart uses,
        // then resumes the game flow.
        _innocentCardList.transform.DOLocalMove(new Vector3(0, -950, 0), 1).OnComplete(() =>
          {
              GameDefaultManager.Instance._mapScript.EndMessageExcute();
          }
          );
    }
    /// <summary>
    /// Starts the chosen-Jack sequence: a one-second pause, the chosen card removed from the
    /// innocent list, the list slid away, then the reveal in RemoveInnocentCardList and the flight
    /// in RemoveJackCardCoroutine.
    /// </summary>
    public void ChooseJackFinishHideInnocentCardList()
    {
        StartCoroutine(RemoveAnimationStart());
    }
    /// <summary>
    /// 移除InnocentCardList无辜者列表
    /// </summary>
    IEnumerator RemoveAnimationStart()
    {
        yield return new WaitForSeconds(1);
        InnocentCardList       innocentCardListScript = Instance._innocentCardList.GetComponent<InnocentCardList>();
        innocentCardListScript.RemoveChooseCard(GameDefaultManager.Instance._jackChessUnitKind);
        // OnKill rather than OnComplete: DOTween kills a finished tween by default, so the reveal
        // runs after the slide ends, and it also runs if the tween is killed early.
        _innocentCardList.transform.DOLocalMove(new Vector3(0, -950, 0), 1).OnKill(RemoveInnocentCardList);
    }
    private void RemoveInnocentCardList()
    {
        // Builds a reveal overlay named ShowJackObj under this panel, holding a card named
        // JackCard. Later steps find both by these names, and Find returns the first match, so
        // with two overlays alive they would act on the first one.
        GameObject showJackObj = GameObject.Instantiate<GameObject>(GameResourcesManager.GetPrefab("ShowJackObj"));
        showJackObj.transform.SetParent(Instance.transform, false);
        showJackObj.name = "ShowJackObj";

        Text showJackTitle = showJackObj.transform.Find("Title/Text").GetComponent<Text>();
        
        GameObject jackCard = GameObject.Instantiate<GameObject>(GameResourcesManager.GetInnocentCardPrefab(GameDefaultManager.Instance._jackChessUnitKind.ToString()));
        jackCard.transform.SetParent(showJackObj.transform, false);
        jackCard.name = "JackCard";

        // Only the player whose role is Jack sees the card face and its name; every other role
        // sees the card back and a neutral title.
        if (GameDefaultManager.Instance._roleKind == RoleKind.Jack)
        {
            jackCard.transform.Find("back").gameObject.SetActive(false);
            jackCard.transform.Find("front").gameObject.SetActive(true);
            string name = GameMainLogic.ReturnChineseName(GameDefaultManager.Instance._jackChessUnitKind);
            showJackTitle.text = "杰克就是，" + name;
        }
        else
        {
            jackCard.transform.Find("back").gameObject.SetActive(true);
            jackCard.transform.Find("front").gameObject.SetActive(false);
            showJackTitle.text = "对手选择完毕！";
        }
        StartCoroutine(RemoveJackCardCoroutine());
    }
    IEnumerator RemoveJackCardCoroutine()
    {
        // After 1.5 seconds the card flies to the left bar's JackRole slot over 1.5 seconds. The
        // scale tween is inserted at time 0, so it shrinks to 0.42 during the first 0.5 seconds of
        // that flight. The callback is appended after both tweens and fires at the 1.5-second
        // mark.
        yield return new WaitForSeconds(1.5f);
        Transform showJackObjTrans = Instance.transform.Find("ShowJackObj");
        Transform jackCardTrans = showJackObjTrans.Find("JackCard");

        Sequence sequence = DOTween.Sequence();
        sequence.Append(jackCardTrans.DOMove(GameDefaultManager.Instance._mapScript._left_bar.Find("JackCard/JackRole").position, 1.5f));
        sequence.Insert(0, jackCardTrans.DOScale(new Vector3(0.42f, 0.42f, 1), 0.5f));
        sequence.AppendCallback(SequenceCallBack);
    }
    private void SequenceCallBack()
    {
        // Reparents the card under JackRole and keeps its local values, so its 0.42 local scale
        // carries over. It zeroes the card's position onto the slot and only then destroys the
        // overlay, which no longer contains the card.
        Transform showJackObjTrans = transform.Find("ShowJackObj");
        Transform jackCardTrans = showJackObjTrans.Find("JackCard");
        jackCardTrans.SetParent(GameDefaultManager.Instance._mapScript._left_bar.Find("JackCard/JackRole"), false);
        jackCardTrans.localPosition = new Vector3(0, 0, 0);
        Destroy(transform.Find("ShowJackObj").gameObject) ;

        // Hands control back to the game flow once the reveal is finished.
        GameDefaultManager.Instance._mapScript.EndMessageExcute(); 
    }

    /// <summary>
    /// 显示RoleCardList角色卡牌列表
    /// </summary>
    public void ShowRoleCardList()
    {
        // Slides the role list to the origin over one second. OnStart raises _showIsPlaying so
        // button presses are ignored while the list moves. On completion, a slide started by game
        // flow rather than by the show button calls EndMessageExcute, the hide button becomes the
        // visible one, and both click flags and the playing flag are cleared.
        _roleCardList.transform.DOLocalMove(Vector3.zero, 1).OnComplete(() =>
     {
         if (!_clickBtnToShow)
         {
             GameDefaultManager.Instance._mapScript.EndMessageExcute();
         }

         ShowBtn(_hideRoleCardListBtn);
         HideBtn(_showRoleCardListBtn);
         _clickBtnToHide = false;
         _clickBtnToShow = false;
         _showIsPlaying = false;
     })
            .OnStart(() =>
            {
                _showIsPlaying = true;
            });
    }

    /// <summary>
    /// 隐藏RoleCardList角色卡牌列表
    /// </summary>
    public void HideRoleCardList()
    {
        // A call that arrives while the hide slide runs starts no second tween. It clears
        // _hideIsPlaying and returns, which sends the running tween's completion into the else
        // branch below.
        if (_hideIsPlaying)
        {
            _hideIsPlaying = false;
            return;
        }

        // If the list is already at the hidden position, for example after a second hide with no
        // show in between, no tween runs. Both buttons are hidden and HideRoleCardListEnd is set
        // at once, the same outcome as a finished game-flow hide.
        if (_roleCardList.transform.localPosition == _hidePosition) // 当在最前面或者已经隐藏过之后  将按钮进行隐藏操作 且不播放动画
        {
            HideBtn(_showRoleCardListBtn);
            HideBtn(_hideRoleCardListBtn);
            RoleCard.HideRoleCardListEnd = true; //在最前面隐藏时也交换柱子的顺序   因为hide和show动作是连在一起的   只要有一个InnocentCardList或RoleCardList在最前面 那就能执行交换柱子顺序的操作
            return;
        }

        // One-second slide back to the position recorded in Start; OnStart sets _hideIsPlaying,
        // which the completion reads.
        _roleCardList.transform.DOLocalMove(_hidePosition, 1).OnComplete(() =>
        {
            // Both flags true means the hide button started this slide and no call interrupted it.
            // The show button is offered, and _clickBtnToHide stays set until ShowRoleCardList's
            // completion clears it.
            if (_clickBtnToHide && _hideIsPlaying) //判断是否有播放 当有播放状态时 在最后面显示的按钮需要隐藏 且在最前面显示的按钮显示
            {
                _hideIsPlaying = false;
                ShowBtn(_showRoleCardListBtn);
                HideBtn(_hideRoleCardListBtn);
            }
            else
            {
                // A game-flow hide, or one interrupted by a repeat call: both buttons are hidden
                // and HideRoleCardListEnd is set on RoleCard.
                _hideIsPlaying = false;

                HideBtn(_showRoleCardListBtn);
                HideBtn(_hideRoleCardListBtn);
                if (_clickBtnToHide)
                {
                    _clickBtnToHide = false;
                }
                RoleCard.HideRoleCardListEnd = true;

            }


        }).OnStart(() =>
        {
            _hideIsPlaying = true;
        });
    }

    /// <summary>
    /// 偶数回合是发牌展示  卡牌正面那个按钮可点击
    /// </summary>
    public void EvenRoundDealCards()
    {
        // Expects cards already built by ShowAllocatedRoleCardList or ResetRoleCardList and named
        // after their ChessUnitKind. A kind with no matching child makes Find return null, and the
        // .gameObject access then throws.
        Transform cardListTrans = transform.Find("RoleCardList/CardList");

        // Each even-round card is turned face up with only its front clickable, then the whole
        // list slides in.
        foreach (ChessUnitKind cardID in GameDefaultManager.Instance._evenRoundCardList)
        {
            string name = cardID.ToString();

            GameObject cardFrontObj = cardListTrans.Find(name + "/front").gameObject;
            GameObject cardBackObj = cardListTrans.Find(name + "/back").gameObject;

            cardFrontObj.SetActive(true);
            cardBackObj.SetActive(false);

            Button backBtn = cardBackObj.GetComponent<Button>();
            backBtn.interactable = false;

            Button frontBtn = cardFrontObj.GetComponent<Button>();
            frontBtn.interactable = true;
        }
        Debug.Log("偶数回合发牌EvenRoundDealCards");
        ShowRoleCardList();
    }
    /// <summary>
    /// 生成角色卡牌列表
    /// 奇数回合的卡牌显示正面 正面可点击
    /// 偶数回合的卡牌显示背面 正面背面都不可点击
    /// </summary>
    public void ShowAllocatedRoleCardList()
    {
        //            奇数回合
        int cnt = 0;
        // Destroy is deferred to the end of the frame, so removing children while enumerating the
        // transform does not disturb the loop; the old cards still count as children until then.
        Transform cardListTrans = transform.Find("RoleCardList/CardList");
        foreach (Transform obj in cardListTrans)
        {
            Destroy(obj.gameObject);
        }

        // cnt runs across both loops, so right-bar slots follow card order. With four odd-round
        // and four even-round cards, the odd ones get 0 to 3 and the even ones get 4 to 7.
        foreach (ChessUnitKind cardID in GameDefaultManager.Instance._oddRoundCardList)
        {

            string name = cardID.ToString();

            GameObject itemCard = GameObject.Instantiate<GameObject>(GameResourcesManager.GetRoleCardListPrefab(name));
            itemCard.transform.SetParent(cardListTrans, false);
            // Each card is named after its kind so EvenRoundDealCards can find it by path later.
            itemCard.name = name;

            GameObject cardFrontObj = itemCard.transform.Find("front").gameObject;
            GameObject cardBackObj = itemCard.transform.Find("back").gameObject;


            cardFrontObj.SetActive(true);
            cardBackObj.SetActive(false);

            Button backBtn = cardBackObj.GetComponent<Button>();
            backBtn.interactable = false;

            Button frontBtn = cardFrontObj.GetComponent<Button>();
            frontBtn.interactable = true;

            GameDefaultManager.Instance._mapScript.AddCardToRightBar(name, cnt);
            cnt++;
        }
        //      偶数回合
        foreach (ChessUnitKind cardID in GameDefaultManager.Instance._evenRoundCardList)
        {
            string name = cardID.ToString();

            GameObject itemCard = GameObject.Instantiate<GameObject>(GameResourcesManager.GetRoleCardListPrefab(name));
            itemCard.transform.SetParent(cardListTrans, false);
            itemCard.name = name;
            GameObject cardFrontObj = itemCard.transform.Find("front").gameObject;
            GameObject cardBackObj = itemCard.transform.Find("back").gameObject;

            // Even-round cards start face down with neither side clickable until
            // EvenRoundDealCards turns them.
            cardFrontObj.SetActive(false);
            cardBackObj.SetActive(true);

            Button backBtn = cardBackObj.GetComponent<Button>();
            backBtn.interactable = false;

            Button frontBtn = cardFrontObj.GetComponent<Button>();
            frontBtn.interactable = false;

            GameDefaultManager.Instance._mapScript.AddCardToRightBar(name, cnt);
            cnt++;
        }


        // Only on the first round of day one does this also run the round-end flow and the mask
        // logic before the list slides in.
        if (GameDefaultManager.Instance.CurrentDay == 1 && GameDefaultManager.Instance.CurrentRound == 1)
        {
            GameMainLogic.RoundEndGameFlowLogicControl();

            GameMainLogic.RoundEndMaskControl();
        }
        ShowRoleCardList();
    }

    /// <summary>
    /// Rebuilds the list like ShowAllocatedRoleCardList but does not slide it in, and chooses the
    /// even-round cards' face from the day's parity. Right-bar indices are reassigned from 0 in the
    /// same order.
    /// </summary>
    public void ResetRoleCardList(int day)
    {
        int cnt = 0;
        Transform cardListTrans = transform.Find("RoleCardList/CardList");
        foreach (Transform obj in cardListTrans)
        {
            Destroy(obj.gameObject);
        }
        foreach (ChessUnitKind cardID in GameDefaultManager.Instance._oddRoundCardList)
        {
            string name = cardID.ToString();

            GameObject itemCard = GameObject.Instantiate<GameObject>(GameResourcesManager.GetRoleCardListPrefab(name));
            itemCard.transform.SetParent(cardListTrans, false);
            itemCard.name = name;
            GameObject cardFrontObj = itemCard.transform.Find("front").gameObject;
            GameObject cardBackObj = itemCard.transform.Find("back").gameObject;


            cardFrontObj.SetActive(true);
            cardBackObj.SetActive(false);

            Button backBtn = cardBackObj.GetComponent<Button>();
            backBtn.interactable = false;

            Button frontBtn = cardFrontObj.GetComponent<Button>();
            frontBtn.interactable = true;

            GameDefaultManager.Instance._mapScript.AddCardToRightBar(name, cnt);
            cnt++;
        }
        //      偶数回合
        foreach (ChessUnitKind cardID in GameDefaultManager.Instance._evenRoundCardList)
        {
            string name = cardID.ToString();
            GameObject itemCard = GameObject.Instantiate<GameObject>(GameResourcesManager.GetRoleCardListPrefab(name));
            itemCard.transform.SetParent(cardListTrans, false);
            itemCard.name = name;


            // Odd days show the even-round cards face down and locked; for example, day 3 gives 3
            // % 2 == 1. Even days such as 2 show them face up with the front clickable. In C# a
            // negative odd day gives -1 and falls to the face-up branch.
            if (day % 2 == 1)
            {

                GameObject cardFrontObj = itemCard.transform.Find("front").gameObject;
                GameObject cardBackObj = itemCard.transform.Find("back").gameObject;

                cardFrontObj.SetActive(false);
                cardBackObj.SetActive(true);

                Button backBtn = cardBackObj.GetComponent<Button>();
                backBtn.interactable = false;

                Button frontBtn = cardFrontObj.GetComponent<Button>();
                frontBtn.interactable = false;
            }
            else
            {
                GameObject cardFrontObj = itemCard.transform.Find("front").gameObject;
                GameObject cardBackObj = itemCard.transform.Find("back").gameObject;
                cardFrontObj.SetActive(true);
                cardBackObj.SetActive(false);

                Button backBtn = cardBackObj.GetComponent<Button>();
                backBtn.interactable = false;

                Button frontBtn = cardFrontObj.GetComponent<Button>();
                frontBtn.interactable = true;

            }
            GameDefaultManager.Instance._mapScript.AddCardToRightBar(name, cnt);
            cnt++;
        }
    }

    /// <summary>
    /// Activates the button if needed and parents it under the mask panel when that panel is
    /// active, otherwise under this panel. SetParent keeps the world position, so the button does
    /// not jump on screen.
    /// </summary>
    private void ShowBtn(Button button)
    {
        if (!button.IsActive())
        {
            button.gameObject.SetActive(true);
        }
        if (PanelMainUIController.Instance.PanelMask.activeSelf)
        {
            button.transform.SetParent(PanelMainUIController.Instance.PanelMask.transform);
        }
        else
        {
            button.transform.SetParent(transform);
        }
    }
    /// <summary>
    /// Deactivates the button and always returns it to this panel, undoing any move under the mask
    /// made by ShowBtn.
    /// </summary>
    private void HideBtn(Button button)
    {
        if (button.IsActive())
        {
            button.gameObject.SetActive(false);
        }

        button.transform.SetParent(transform);
    }
    #endregion

    #region PrivateMethod  --  私有方法


    #endregion


}
