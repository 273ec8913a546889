/*
 * Shows an enlarged copy of a small card while it is long-pressed, and removes that copy when the
 * press ends. Awake adds a LongPressOrClickEventTrigger at runtime and attaches two listeners to
 * it. The listeners share the _largeCard field: the press-start listener fills it and the
 * press-end listener destroys what it holds. Only eight unit kinds get an enlarged card; for any
 * other kind a long press creates nothing.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
public class CardLongPressScaleTool : MonoBehaviour
{
    private GameObject _largeCard;
    /// <summary>
    /// The enum name is also the prefab file name under Prefabs/UIPrefab/LargeCard, so each listed
    /// kind needs a prefab with exactly that name.
    /// </summary>
    public ChessUnitKind chessUnitKind;
    private void Awake()
    {
        LongPressOrClickEventTrigger _longPressEventTrigger = gameObject.AddComponent<LongPressOrClickEventTrigger>();
        _longPressEventTrigger.onLongPress.AddListener(() =>
        {
            Debug.Log("onLongPress");
            if (chessUnitKind == ChessUnitKind.Inspector_Lestrade ||chessUnitKind ==ChessUnitKind.Jeremy_Bert || chessUnitKind ==ChessUnitKind.John_H_Watson ||chessUnitKind ==ChessUnitKind.John_Smith ||chessUnitKind == ChessUnitKind.Miss_Stealthy || chessUnitKind ==ChessUnitKind.Sergeant_Goodley|| chessUnitKind ==ChessUnitKind.Sherlock_Holmes|| chessUnitKind ==ChessUnitKind.Sir_William_Gull)
            {
                string path = "Prefabs/UIPrefab/LargeCard/" + chessUnitKind.ToString();
                GameObject cardGO = Instantiate(UnityEngine.Resources.Load(path)) as GameObject;
                cardGO.transform.SetParent (PanelMainUIController.Instance.PanelPopupTip.transform, false);
                _largeCard = cardGO;
                // The copy first takes the small card's world position, so it starts centred on
                // it. It is then shifted in the popup panel's local space.
                _largeCard.transform.position = this.transform.position;
                Vector2 largeCardSizeDelta = _largeCard.GetComponent<RectTransform>().rect.size;
                Vector2 sizeDelta = this.transform.GetComponent<RectTransform>().rect.size;
                Debug.Log("largeCardSizeDelta1" + largeCardSizeDelta.x);
                Debug.Log("sizeDelta1" + sizeDelta.x);
                Debug.Log("_largeCard.transform.localPosition1" + _largeCard.transform.localPosition);
                Debug.Log("_largeCard.transform.position1" + _largeCard.transform.position);
                // A local x below Mathf.Epsilon, zero included, pushes the copy right; anything
                // else pushes it left. The shift is half of each card's width, so the two cards
                // end up edge to edge. Example: copy width 300, small width 100, x -50 gives -50 +
                // 150 + 50 = 150.
                if (_largeCard.transform.localPosition.x < Mathf.Epsilon)
                {
                    Debug.Log(1);
                    _largeCard.transform.localPosition = new Vector3(_largeCard.transform.localPosition.x + Mathf.Abs(largeCardSizeDelta.x / 2) + Mathf.Abs(sizeDelta.x / 2), _largeCard.transform.localPosition.y, 0);
                }
                else
                {
                    Debug.Log(2);
                    _largeCard.transform.localPosition = new Vector3(_largeCard.transform.localPosition.x - Mathf.Abs(largeCardSizeDelta.x / 2) - Mathf.Abs(sizeDelta.x / 2), _largeCard.transform.localPosition.y, 0);
                }
                float maxLimitPositionY = 165f;
                // This keeps the copy vertically within ±165 of the panel's origin. A y of 200
                // becomes 165, -180 becomes -165, and 100 is left as it is.
                if (Mathf.Abs(_largeCard.transform.localPosition.y) > maxLimitPositionY)
                {
                    if(_largeCard.transform.localPosition.y>Mathf.Epsilon)
                    {
                        _largeCard.transform.localPosition = new Vector3(_largeCard.transform.localPosition.x, maxLimitPositionY, 0);
                    }
                    else
                    {
                        _largeCard.transform.localPosition = new Vector3(_largeCard.transform.localPosition.x, -maxLimitPositionY, 0);
                    }
                }
                Debug.Log("_largeCard.transform.localPosition2" + _largeCard.transform.localPosition);
                Debug.Log("_largeCard.transform.position2" + _largeCard.transform.position);
            }
        });
        _longPressEventTrigger.onLongPressEnd.AddListener(() =>
        {
            Debug.Log("onLongPressEnd");
            // The field stays null when the kind was not one of the eight listed, so nothing is
            // destroyed in that case.
            if (_largeCard != null)
            {
                Destroy(_largeCard);
            }
        });
        
    }
    private void Start()
    {
        
    }
    private void Update()
    {

    }
}
