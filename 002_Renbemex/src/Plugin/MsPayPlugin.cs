/*
 * Payment plugin whose pay and static HandleMissingOrder have empty bodies; pay returns without
 * invoking its callback.
 */
using System;
using Renbemex.Model;
using Renbemex.Plugin.InterFace;
using Renbemex.Service.ServerLayer;
using MiniJSON;
using UnityEngine;
namespace Renbemex.Plugin
{
    public class MsPayPlugin : PaymentPluginBase
    {
        public override void pay(Action<ServerResultMsg> callBack)
        {
            

        }


      public static void HandleMissingOrder()
      {
      }
    }
}
