using System.Collections.Generic;

/// <summary>
/// The tutorial's progress: for each guide (by id) the step the player reached, as the user's
/// "FreshStep" holds it. The screens report their moments to it (OnEvent). The guides' steps
/// themselves (texts, pointers) are not part of this game's files, so no step is ever shown and
/// nothing of the guide covers the lobby.
/// </summary>
public class GuideSystem : Singleton<GuideSystem>
{
	private Dictionary<string, int> m_dictSteps = new Dictionary<string, int>();

	/// <summary>Takes the player's progress from the user's info.</summary>
	public void InitGuideData()
	{
		m_dictSteps.Clear();
		LitJson.JsonData info = UserData.Instance.Info.m_pobjData;
		if (info.Contains("FreshStep"))
		{
			foreach (string id in info["FreshStep"].Keys)
			{
				m_dictSteps[id] = UserData.Instance.Info.GetFreshStep(id);
			}
		}
	}

	public void OnEvent(GuideCondition condition)
	{
		OnEvent(condition, null);
	}

	/// <summary>A screen's moment; no step of a guide waits for it, so the screen is left running.</summary>
	public void OnEvent(GuideCondition condition, IUIWrapper wrapper)
	{
	}

	/// <summary>The guide is done with: it no longer waits for any moment.</summary>
	public void RemoveGuide(string id)
	{
		m_dictSteps.Remove(id);
	}

	/// <summary>The activity list may open over the lobby: no guide step is shown there.</summary>
	public bool IsShowActivityUI()
	{
		return true;
	}
}
