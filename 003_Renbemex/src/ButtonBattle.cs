/*
 * Sets up one level button from the stage's star count; SetLevel must give the level before Init.
 * Levels below the count keep the finish sprite, levels above it get frame_4, and only the level
 * equal to the count stays clickable.
 */
using UnityEngine;

public class ButtonBattle : MonoBehaviour
{
    public UISprite m_pobjBackground;
    public UISprite m_pobjFinish;
    public UISprite m_pobjExtra;
    public StringIDLabel m_pobjOption;
	int m_n32Level;

	public void SetLevel(int n32Level)
	{
		m_n32Level = n32Level;
	}

    public void Init(MapDataBase.StageData stageData, int n32Star)
    {
        MapDataBase.Level level = stageData.GetLevel(m_n32Level);

        // The extra sprite survives only on a FirstBlood level that is not passed yet, e.g. level
        // 3 with 2 stars.
        if (!level.FirstBlood ||n32Star > m_n32Level)
        {
            GameObject.Destroy(m_pobjExtra.gameObject);
        }

        if (n32Star <= m_n32Level)
        {
            GameObject.Destroy(m_pobjFinish.gameObject);
        }

        if (n32Star < m_n32Level)
        {
            m_pobjBackground.spriteName = "frame_4";
        }

        if (n32Star == m_n32Level)
        {
			collider.enabled = true;
		}
		else
		{
			collider.enabled = false;
	    }

        m_pobjOption.text = level.AchievementText;
    }
}
