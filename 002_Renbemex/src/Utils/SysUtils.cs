using Renbemex.Plugin.Factory;
using Renbemex.Utils.Model;

namespace Renbemex.Utils
{
	/// <summary>The device's details, as the system plugin reports them.</summary>
	public class SysUtils
	{
		public DeviceInfo getDeviceInfo()
		{
			return DeviceInfo.DeserializeFromJsonStr(SysPluginFactory.CreateInstance().GetDeviceInfoJsonString());
		}
	}
}
