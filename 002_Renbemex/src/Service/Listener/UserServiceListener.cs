namespace Renbemex.Service.Listener
{
	/// <summary>Listens to UserService; the game hands none in.</summary>
	public interface UserServiceListener
	{
	}
}
