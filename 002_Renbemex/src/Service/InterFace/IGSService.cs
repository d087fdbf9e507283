namespace Renbemex.Service.InterFace
{
	/// <summary>The game-server service; callers use GSService itself.</summary>
	public interface IGSService
	{
	}
}
