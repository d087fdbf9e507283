/*
 * Hands creation of the SNS plugin to the SNSPluginFactory in Renbemex.Plugin. The clientType read
 * beforehand throws if PPServiceManager has no configuration.
 */
using System;
using Renbemex.Plugin.InterFace;
using Renbemex.Plugin;
using Renbemex.Enum;
namespace Renbemex.Plugin.Factory
{
		public class SNSPluginFactory
		{

				private SNSPluginFactory ()
				{
				}

				public static ISNSPlugin CreateInstance (SNSTYPE snsType)
				{
						
						Renbemex.Enum.ClientType currentplatform = PPServiceManager.GetInstance ().GetPPConfigs ().clientType;
						return Renbemex.Plugin.SNSPluginFactory.CreateInstance (snsType);
				}
		}
}
