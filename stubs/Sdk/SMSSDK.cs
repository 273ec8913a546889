// Stand-in for the SMS verification code SDK (cn.SMSSDK.Unity): no SMS is sent; getCode makes a random 4-digit code
// for the phone and prints it (as the SMS would bring it); commitCode checks it. Answers reach the handler set by
// setHandler on the next frame, through the main thread's SynchronizationContext, as the real SDK's answers do.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace cn.SMSSDK.Unity
{
    public enum CodeType { TextCode, SMS_VERIFY_CODE }

    public interface SMSSDKHandler
    {
        void onComplete(int action, object resp);
        void onError(int action, object resp);
    }

    public class UserInfo
    {
    }

    public class SMSSDK : MonoBehaviour
    {
        public string appKey;
        public string appSerect;

        private SMSSDKHandler _handler;
        private readonly Dictionary<string, string> _codes = new Dictionary<string, string>();

        public void init(string appKey, string appSecret, bool isWarn)
        {
            this.appKey = appKey;
            appSerect = appSecret;
        }

        public void setHandler(SMSSDKHandler handler) { _handler = handler; }

        public void enableWarn(bool isWarn) { }

        /// <summary>action 1: a new code is "sent" to the phone.</summary>
        public void getCode(CodeType type, string phoneNumber, string zone)
        {
            string code = System.Random.Shared.Next(1000, 10000).ToString();
            _codes[zone + " " + phoneNumber] = code;
            Debug.Log("[SMSSDK] SMS to +" + zone + " " + phoneNumber + ": your verification code is " + code);
            Answer(true, 1, null);
        }

        /// <summary>action 2: checks the code the user typed against the last one sent to that phone.</summary>
        public void commitCode(string phoneNumber, string zone, string code)
        {
            string sent;
            bool match = _codes.TryGetValue(zone + " " + phoneNumber, out sent) && sent == code;
            Answer(match, 2, match ? null : "{\"status\":468,\"description\":\"wrong verification code\"}");
        }

        private void Answer(bool ok, int action, object resp)
        {
            SMSSDKHandler handler = _handler;
            if (handler == null) return;
            SendOrPostCallback answer = _ => { if (ok) handler.onComplete(action, resp); else handler.onError(action, resp); };
            SynchronizationContext context = SynchronizationContext.Current;
            if (context != null) context.Post(answer, null); else answer(null);
        }
    }
}
