/*
 * Header of the friends' games layer: LastResult hides the button and swaps the title sprite, and
 * the back handler closes the layer.
 */
using UnityEngine;

public class FriendGamesInterface : MonoBehaviour
{
    public UISprite m_uiSpriteTitle;
    public GameObject m_Button;
    
    public void LastResult()
    {
        m_Button.SetActive(false);
        m_uiSpriteTitle.spriteName = "xiangxisaikuang";
    }

    void OnBackButton()
    {
        UISystem.Instance.Backward(this.gameObject);
    }
}
