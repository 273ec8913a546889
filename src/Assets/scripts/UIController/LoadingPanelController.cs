/*
 * A loading indicator, created on demand on the popup tip layer, that turns in steps and removes
 * itself after 30 seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingPanelController : MonoBehaviour
{
    public Image _loadingImage;
    private RectTransform rectTran;

    private float _loadingWaitTime;
    private int frameCount = 0;
    private Vector3 rotatePoint;
    //旋转速度
    private float rotateSpeed = 5;
    private static LoadingPanelController _instance = null;
    public static LoadingPanelController Instance
    {
        get
        {
            // Unity treats a destroyed object as null, so after the panel destroys itself the next
            // access builds a new one.
            if (_instance == null)
            {
                lock (_lockHelper)
                {
                    if (_instance == null)
                    {
                        GameObject uIObj = PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_PopupTip, "LoadingPanel", 10);
                        _instance = uIObj.GetComponent<LoadingPanelController>();

                    }
                }
            }
            return _instance;
        }
    }

    private static readonly object _lockHelper = new object();


    private void Start()
    {
        rectTran = _loadingImage.GetComponent<RectTransform>();
    }

    private void Update()
    {
        // The elapsed time is never reset, so the panel lives for at most about 30 seconds.
        _loadingWaitTime += Time.deltaTime;
        if (_loadingWaitTime > 30)  // 30秒就销毁loading Panel
        {
            Destroy(gameObject);

        }
        else
        {
            frameCount++;
            // Turns the image in 30-degree steps once every rotateSpeed frames, so a larger value
            // spins slower and the speed depends on frame rate. At 60 fps that is 12 steps, or 360
            // degrees, per second.
            if (frameCount % rotateSpeed == 0)
            {
                rectTran.Rotate(Vector3.forward, 30);
            }
        }


    }


}
