using Renbemex.Model;

namespace Renbemex.Service.Listener
{
	/// <summary>Gets PaymentService's answers when the call gives no callback.</summary>
	public interface PaymentServiceListener
	{
		void OnPayComplete(ServerResultMsg msg, object state);
		void onGetPayChannelsComplete(ServerResultMsg msg, object state);
		void onGetPayChannelProductInfoComplete(ServerResultMsg msg, object state);
	}
}
