namespace Renbemex.Service.InterFace
{
	/// <summary>The payment service; callers use PaymentService itself.</summary>
	public interface IPaymentService
	{
	}
}
