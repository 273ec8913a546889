// Stand-in for the QQ/WeChat sign-in SDK (cn.sharesdk.unity3d): neither app is installed on this "phone", so
// IsClientValid is false and GetUserInfo answers showUserHandler with ResponseState.Fail on the next frame.
// GetAuthInfo is empty unless a test's own SetAuthInfo call gave the platform an account.
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace cn.sharesdk.unity3d
{
    public enum PlatformType { QQ, WeChat }

    public enum ResponseState { SimpleResponse, Fail, Cancel }

    public delegate void ResultHandler(int reqID, ResponseState state, PlatformType type, Hashtable data);

    public class ShareSDK : MonoBehaviour
    {
        public ResultHandler showUserHandler;

        private int _reqID;

        public bool IsClientValid(PlatformType type) { return false; }

        public int GetUserInfo(PlatformType type)
        {
            int reqID = ++_reqID;
            Hashtable data = new Hashtable { ["msg"] = type + " client is not installed", ["stack"] = "" };
            Debug.Log("[ShareSDK] GetUserInfo " + type + ": " + data["msg"]);
            ResultHandler handler = showUserHandler;
            if (handler != null)
            {
                SynchronizationContext context = SynchronizationContext.Current;
                if (context != null) context.Post(_ => handler(reqID, ResponseState.Fail, type, data), null);
                else handler(reqID, ResponseState.Fail, type, data);
            }
            return reqID;
        }

        private readonly Dictionary<PlatformType, Hashtable> _authInfo = new Dictionary<PlatformType, Hashtable>();

        public void SetAuthInfo(PlatformType type, Hashtable authInfo) { _authInfo[type] = authInfo; }

        public Hashtable GetAuthInfo(PlatformType type)
        {
            return _authInfo.TryGetValue(type, out Hashtable authInfo) ? authInfo : new Hashtable();
        }
    }
}
