/*
 * Shows a one-off popup with an identity message that slides into place, holds, fades out and
 * destroys itself. The static Instance creates the popup through PanelMainUIController on first
 * use and returns the same component after that.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ShowIdentityPanelController : MonoBehaviour
{
    public static ShowIdentityPanelController _instance = null;
    public static readonly object _lockHelper = new object();
    public Text _identityTxt;
    public static ShowIdentityPanelController Instance
    {
        get
        {
            if (_instance == null)
            {
                // Double-checked locking around the creation. After Destroy, Unity's == null
                // reports the destroyed component as null, so the next access builds a fresh
                // popup.
                lock (_lockHelper)
                {
                    if (_instance == null)
                    {
                        GameObject go = PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_PopupTip, "ShowIdentityPanel", 0);
                        _instance = go.GetComponent<ShowIdentityPanelController>();
                    }
                }
            }
            return _instance;
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        if (_identityTxt == null)
        {
            // Looked up by child name only when no Text was assigned in the inspector.
            _identityTxt = transform.Find("IdentityTxt").GetComponent<Text>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    public void ShowMsg(string msg, float timeDelay)
    {
        _identityTxt.text = msg;
        // SetUpdate(true) makes every tween here run on unscaled time, so the popup still plays
        // while the game is paused.
        transform.DOLocalMove(new Vector3(-38f, 140f, 0f), 0.4f).SetEase(Ease.OutBack).SetUpdate(true).OnComplete(() =>
        {
            // Moves to the same point it already reached, which works as a hold of timeDelay
            // seconds before both fades start.
            transform.DOLocalMove(new Vector3(-38f, 140f, 0f), timeDelay).SetEase(Ease.OutBack).SetUpdate(true).OnComplete(() => {
            // The object is destroyed when the image's one-second fade ends; the text fades over
            // the same second.
            GetComponent<Image>().DOFade(0f, 1f).SetEase(Ease.Linear).SetUpdate(true).OnComplete(() => {
                Destroy(gameObject);
            });
            _identityTxt.DOFade(0f,1f).SetEase(Ease.Linear).SetUpdate(true);
            });
        });
    }
}
