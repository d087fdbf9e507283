/*
 * Toggles the wall's sprite object on or off through Show.
 */
using UnityEngine;
 
public class MazeWall : MonoBehaviour
{
	public UISprite			m_pobjSprite;

    void Show(bool show)
    {
        m_pobjSprite.gameObject.SetActive(show);
    }

}
