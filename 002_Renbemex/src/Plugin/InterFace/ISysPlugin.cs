namespace Renbemex.Plugin.InterFace
{
	/// <summary>The phone's system services, made by SysPluginFactory.</summary>
	public interface ISysPlugin
	{
		string GetDeviceInfoJsonString();
	}
}
