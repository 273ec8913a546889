/*
 * Two-state button built on a click counter: each click flips the sprite between _onImage and
 * _offImage and passes the new state to _toggleButtonClickCallBack.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 选择按钮
/// </summary>
public class ToggleButtonController : MonoBehaviour
{
	/// <summary>
    /// 按钮选择 回调
    /// </summary>
	public delegate void ToggleButtonClickCallBack (bool IsOn);
	public  ToggleButtonClickCallBack _toggleButtonClickCallBack;

	public Button _toggleButton;
    public Sprite _onImage;
	public Sprite _offImage;

    /// <summary>
    /// An odd count means on; since the count starts at 0, the toggle begins off and the first
    /// click turns it on.
    /// </summary>
    private int _clickCount = 0;
	// Use this for initialization
	void Start ()
	{
		// Replaces any button assigned in the Inspector with the Button on this object.
		_toggleButton = GetComponent<Button> ();
        _toggleButton.onClick.AddListener(ToggleButtonClick);
    }

    public bool IsOn
    {
        get
        {
            return (_clickCount % 2 == 1) ? true : false;
        }
    }

    public void ToggleButtonClick()//按钮点击事件
    {
        _clickCount++;
        if (_clickCount % 2 == 1)
        {
            GetComponent<Image>().sprite = _onImage;
        }
        else
        {
            GetComponent<Image>().sprite = _offImage;
        }
        _toggleButtonClickCallBack(IsOn);
    }


    // Update is called once per frame
    void Update ()
	{
		
	}

    
}
