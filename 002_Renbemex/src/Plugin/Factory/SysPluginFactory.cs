/*
 * Returns a new SysPlugin. The clientType lookup before it throws when no configuration has been
 * set.
 */
using System;
using Renbemex.Plugin.InterFace;
using Renbemex.Plugin;
namespace Renbemex.Plugin.Factory
{
		public class SysPluginFactory
		{

				private SysPluginFactory ()
				{
				}

				public static ISysPlugin CreateInstance ()
				{
						Renbemex.Enum.ClientType currentplatform = PPServiceManager.GetInstance ().GetPPConfigs ().clientType;
						return new SysPlugin ();
				}
		}
}
