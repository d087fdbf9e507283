/// <summary>
/// A screen's handle for the guide: the guide pauses it while a step is shown, resumes it after,
/// and may drive it with a step's parameter.
/// </summary>
public interface IUIWrapper
{
	void Pause();

	void Resume();

	bool IsPaused();

	void Control(string param);
}
