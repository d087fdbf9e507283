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

        private void callBack(string obj)
        {
            if (obj.StartsWith("GooglePayV3Pay"))
            {
                int result = int.Parse(obj.Remove(0, "GooglePayV3Pay".Length));
                ServerResultMsg rmg = new ServerResultMsg(result,"","");
                PaycallBack(rmg);
            }
        }


		public override void pay(Action<ServerResultMsg> callBack)
		{   
            PaycallBack = callBack;
          AndroidJavaClass unityclass = new AndroidJavaClass("com.Renbemex.Unity.UnityInterFace");
			AndroidJavaObject unityActivity = unityclass.GetStatic<AndroidJavaObject>("current");
			string callToken = "GooglePayV3Pay";

            unityActivity.Call("GooglePayV3Pay", new object[] { parm["udid"], parm["userName"], parm["productId"], parm["gameRoleId"], parm["clientType"], parm["gameName"], parm["releaseChannel"],parm["productId"],"", callToken });

		}
    }
}
