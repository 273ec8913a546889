/*
 * Shared base for UI controllers; CloseUI destroys the controller's whole GameObject.
 */
using UnityEngine;

/// <summary>
/// 所有ui组件的基础类。方便后期进行一些例如关闭ui时对每个ui组件的处理
/// 例如方便进行管理等等其他用途
/// </summary>
public abstract class UIControllerBase : MonoBehaviour {
    public void CloseUI() {
        Destroy(this.gameObject);
    }
}
