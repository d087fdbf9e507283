/*
 * One activity banner: Init swaps the placeholder sprite for a loaded texture, SetUrl stores a
 * link, and a detail click opens that link in the platform webview.
 */
using UnityEngine;

public class ActivityPrefab : MonoBehaviour
{
    public UITexture m_objUITexture;
    public GameObject m_objButton;
    public UISprite m_objUISprite;
    private string m_strUrl = string.Empty;
    
    /// <summary>
    /// A null texture keeps the placeholder sprite visible but still shows the button.
    /// </summary>
    public void Init(Texture2D tex)
    {
        if(tex != null)
        {
            m_objUITexture.mainTexture = tex;
            m_objUITexture.gameObject.SetActive(true);
            m_objUISprite.gameObject.SetActive(false);
        }
        m_objButton.SetActive(true);
    }

    /// <summary>
    /// Null is ignored, so an earlier URL or the empty default is kept.
    /// </summary>
    public void SetUrl(string url)
    {
        if (url != null)
        {
            m_strUrl = url;
        }
    }

    public void SetButton(bool flag)
    {
        m_objButton.SetActive(flag);
    }

    private void OnClickDetail()
    {
        if (string.IsNullOrEmpty(m_strUrl))
            return;
        Platform.Platform.GetInstance().OpenWebview(m_strUrl);
    }
}
