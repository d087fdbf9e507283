/// <summary>
/// One lazily made instance of a plain class, shared by the whole game.
/// </summary>
public class Singleton<T> where T : class, new()
{
	private static T m_pobjInstance = null;

	public static T Instance
	{
		get
		{
			if (m_pobjInstance == null)
			{
				m_pobjInstance = new T();
			}
			return m_pobjInstance;
		}
	}
}
