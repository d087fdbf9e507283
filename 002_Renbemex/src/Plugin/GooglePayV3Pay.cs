/*
 * Starts a purchase through a native Android class and reports the result back. The first
 * GetInstance creates the single instance and subscribes its callBack to
 * PPServiceManagerController's message delegate once. pay stores the caller's callback and invokes
 * the native "GooglePayV3Pay" method with values from parm, and the later native message is routed
 * to that stored callback.
 */
using System;
using System.Collections.Generic;
using Renbemex.Model;
using Renbemex.Plugin.InterFace;
using UnityEngine;
namespace Renbemex.Plugin
{
    public class GooglePayV3Pay : PaymentPluginBase
    {
        private static GooglePayV3Pay current;

        public Action<ServerResultMsg> PaycallBack;
        

        public static GooglePayV3Pay GetInstance()
        {
            if (current == null)
            {
                current = new GooglePayV3Pay();
                PPServiceManagerController.Current.HanddelCallBackMessageDelegate += current.callBack;
            }
            return current;
        }

        private void callBack(string message)
        {
            if (message.StartsWith("GooglePayV3Pay"))
            {
                // The text after the prefix must be an integer. "GooglePayV3Pay0" gives code 0,
                // while a non-numeric rest makes int.Parse throw FormatException.
                int result = int.Parse(message.Remove(0, "GooglePayV3Pay".Length));
                ServerResultMsg resultMsg = new ServerResultMsg(result,"","");
                PaycallBack(resultMsg);
            }
        }


		public override void pay(Action<ServerResultMsg> callBack)
		{   
            PaycallBack = callBack;
          AndroidJavaClass unityclass = new AndroidJavaClass("com.Renbemex.Unity.UnityInterFace");
			AndroidJavaObject unityActivity = unityclass.GetStatic<AndroidJavaObject>("current");
			string callToken = "GooglePayV3Pay";

            // parm, set through init before pay, must hold every key read here, or the indexer
            // throws KeyNotFoundException before the native call is made.
            unityActivity.Call("GooglePayV3Pay", new object[] { parm["udid"], parm["userName"], parm["productId"], parm["gameRoleId"], parm["clientType"], parm["gameName"], parm["releaseChannel"],parm["productId"],"", callToken });

		}
    }
}
