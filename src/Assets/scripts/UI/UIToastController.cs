/*
 * Shows a short text message that slides in, stays, then closes. Each read of Instance adds a new
 * toast object on the toast layer and attaches a fresh controller to it. ShowMsg then finds the
 * label and background children, starts them 500 units below their resting spots and tweens them
 * up. It waits timeDelay seconds, shrinks the whole object to zero and calls CloseUI. Every tween
 * uses unscaled time, so a toast still plays while the game is paused. StopAllAction cuts this
 * chain short.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class UIToastController : UIControllerBase {
   
    public GameObject _label;

    public Vector3 _uiOriginalPositionLabel;

    public GameObject _SpriteDi;

    public Vector3 _uiOriginalPositionSpriteDi;

    public static int LENGTH_LONG = 1;

   
    private static UIToastController _instance;

   
    public static int LENGTH_SHORT ;

  
	private UIToastController () {
	}

 
    private void Awake() {
        
    }

  
    /// <summary>
    /// Nothing is reused here: every read creates another UI object and overwrites _instance.
    /// </summary>
    public static UIToastController Instance {
        get{
            GameObject uiToast = PanelMainUIController.Instance.AddUI (PanelMainUIController.UILayer.L_Toast, "UIToast", 100);
            _instance = uiToast.AddComponent<UIToastController> ();
            return _instance;
        }
    }

   
    void Start () {

		
	}
	
	 
	void Update () {
		
	}

    
    public void ShowMsg(string msg, float timeDelay) {
        _label = transform.Find("LabelText").gameObject;
        _uiOriginalPositionLabel = _label.transform.localPosition;
        _SpriteDi = transform.Find("BackgroundImage").gameObject;
        _uiOriginalPositionSpriteDi = _SpriteDi.transform.localPosition;
        // A zero or negative delay becomes a one-second hold.
        if (timeDelay <= 0f)
        {
            timeDelay = 1f;
        }
        _SpriteDi.transform.DOKill(false);
        _label.transform.DOKill(false);
        _SpriteDi.transform.localPosition = new Vector3(_uiOriginalPositionSpriteDi.x , _uiOriginalPositionSpriteDi.y - 500,_uiOriginalPositionSpriteDi.z);
        _label.transform.localPosition = new Vector3(_uiOriginalPositionLabel.x, _uiOriginalPositionLabel.y - 500, _uiOriginalPositionLabel.z);
        _SpriteDi.transform.DOLocalMove(_uiOriginalPositionLabel, 0.4f).SetUpdate(true).SetEase(Ease.OutBack);
        _label.transform.DOLocalMove(_uiOriginalPositionLabel, 0.4f).SetUpdate(true).SetEase(Ease.OutBack).OnComplete(() => {
            // This moves the label to where it already is, so it acts only as a timeDelay wait
            // before the shrink.
            _label.transform.DOLocalMove(_uiOriginalPositionLabel, timeDelay).SetUpdate(true).OnComplete(() => {
                transform.DOScale(Vector3.zero, 0.1f).OnComplete(()=> {
                    CloseUI();
                }).SetUpdate(true);
            });
        });
        _label.GetComponent<Text>().text = msg;
        // The background is padded around the text's preferred size; a 200×40 text gives a 260×60
        // background.
        _SpriteDi.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(_label.GetComponent<Text>().preferredWidth + 60,_label.GetComponent<Text>().preferredHeight + 20);

    }

    /// <summary>
    /// 停止动画
    /// </summary>
    public void StopAllAction() {
        _SpriteDi.transform.DOKill(false);
        _label.transform.DOKill(false);
        // DOKill(false) kills without completing, so the queued shrink and its CloseUI never run,
        // and CloseUI is called once here.
        transform.DOKill(false);
        CloseUI();
    }
}
