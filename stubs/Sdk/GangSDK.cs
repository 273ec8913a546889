// Stand-in for the guild SDK (GangSDKUnity): login answers its success callback at once; start prints what the
// guild view would show.
using UnityEngine;

namespace GangSDKUnity
{
    public static class GangSDK
    {
        public delegate void LoginSuccessCallback();
        public delegate void LoginFailureCallback(string errorDomain, int errorCode, string errorDescription);

        private static string _appKey;
        private static string _userId;

        public static void init(string appKey) { _appKey = appKey; }

        public static void initAliPay(string appId) { }

        public static void fixiPhoneX() { }

        public static void login(string userId, string nickname, string avatarUrl, int level, string extra1, string extra2,
                                 LoginSuccessCallback success, LoginFailureCallback failure)
        {
            _userId = userId;
            Debug.Log("[GangSDK] login " + userId + " (" + nickname + ", LV." + level + ")");
            // The failure callback is never called here; the real SDK calls it when login fails.
            if (success != null) success();
        }

        public static void start()
        {
            Debug.Log("[GangSDK] would open the guild view of app " + _appKey + " for user " + _userId);
        }
    }
}
