using Renbemex.Model;

namespace Renbemex.Service.Listener
{
	/// <summary>Gets GSService's answer when the call gives no callback.</summary>
	public interface GSServiceListener
	{
		void OnGetLoginGameServersComplete(ServerResultMsg msg, object state);
	}
}
