/*
 * Plays the versus intro before a match and then hands over to the map. Instance adds the VSPanel
 * on the top layer on first use. Start puts the opponent from GameDefaultManager on the left and
 * the local user from GlobalListener on the right. ShowVSPanel runs one DOTween sequence. The
 * player panels slide outward and shake, then the VS badge pops in and holds. Everything squeezes
 * flat and flies up. Last, the panel destroys itself and passes data to the map's ToastRole.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class VSPanelController : MonoBehaviour {

    public Image _leftAvatarImage;
    public Image _rightAvatarImage;
    public Text _leftNickName;
    public Text _rightNickName;
    public Transform _leftPlayerPanel;
    public Transform _rightPlayerPanel;
    public Transform _vsPanel;

    private static VSPanelController _instance = null;

    private static readonly object _lockHelper = new object();

    private VSPanelController()
    { }

    public static VSPanelController Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (_lockHelper)
                {
                    if (_instance == null)
                    {
                        GameObject uiVSPanel = PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_Top, "VSPanel", 100);
                        _instance = uiVSPanel.GetComponent<VSPanelController>();
                    }
                }
            }
            return _instance;
        }
    }
	
	void Start () {
        AsyncImageDownload.Instance.SetAsyncImage(GameDefaultManager._otherPlayerModel.avatarurl, _leftAvatarImage);
        _leftNickName.text = GameDefaultManager._otherPlayerModel.nickname;
        AsyncImageDownload.Instance.SetAsyncImage(GlobalListener.Instance.UserModel.avatarurl, _rightAvatarImage);
        _rightNickName.text = GlobalListener.Instance.UserModel.nickname;
    }

    public void ShowVSPanel(JsonData data)
    {
        // Each side keeps a 50-unit margin from the edge. With a 1080-wide panel and a 400-wide
        // player panel, the offset is 540 − 50 − 200 = 290.
        float leftDistance = this.GetComponent<RectTransform>().sizeDelta.x / 2 -50-
            _leftPlayerPanel.GetComponent<RectTransform>().sizeDelta.x / 2;
        float rightDistance = this.GetComponent<RectTransform>().sizeDelta.x / 2 - 50 -
            _rightPlayerPanel.GetComponent<RectTransform>().sizeDelta.x / 2;
        // Timing: both panels slide during 0–0.5s and shake during 0.5–1.0s. The badge scales in
        // during 1.0–1.3s and holds until 3.3s, and all three squeeze during 3.3–3.5s. The right
        // panel and badge fly up from 3.4s, the left from 3.5s. The callback follows at about
        // 4.0s.
        DOTween.Sequence().Append(_leftPlayerPanel.DOLocalMoveX(-leftDistance, 0.5f).SetUpdate(true).SetEase(Ease.InCubic))
            .Insert(0, _rightPlayerPanel.DOLocalMoveX(rightDistance, 0.5f).SetUpdate(true).SetEase(Ease.InCubic))
            .Append(_leftPlayerPanel.transform.DOShakePosition(0.5f, new Vector3(10, 0, 0), 20, 90, false, true))
            .Insert(0.5f, _rightPlayerPanel.transform.DOShakePosition(0.5f, new Vector3(10, 0, 0), 20, 90, false, true))
            .Append(_vsPanel.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack))
            .Append(_vsPanel.DOScale(Vector3.one, 2))
            .Append(_leftPlayerPanel.DOScale(new Vector3(0.1f, 1, 1), 0.2f).SetUpdate(true)).Insert(3.3f, _rightPlayerPanel.DOScale(new Vector3(0.1f, 1, 1),0.2f).SetUpdate(true))
            .Insert(3.3f,_vsPanel.DOScale(new Vector3(0.1f, 1, 1), 0.2f).SetUpdate(true))
            .Append(_leftPlayerPanel.DOLocalMoveY(1000, 0.5f).SetUpdate(true)).Insert(3.4f, _rightPlayerPanel.DOLocalMoveY(1000, 0.5f).SetUpdate(true))
            .Insert(3.4f, _vsPanel.DOLocalMoveY(1000, 0.5f).SetUpdate(true))
            .AppendCallback(()=> {
                // Destroying here lets the next read of Instance create a new panel for the next
                // match.
                Destroy(this.gameObject);
                GameDefaultManager.Instance._mapScript.ToastRole(data);
            });
    }

	
	void Update () {
		
	}
}
