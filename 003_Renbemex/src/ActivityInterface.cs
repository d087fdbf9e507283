/*
 * Shows a grid of activity banners fetched from the server, along with a server clock that then
 * ticks locally. Enter sends the request and shows a loading indicator. OnGetActivity dismisses
 * the indicator and, on success, passes the data and server time to Init. Init builds one prefab
 * per entry, using textures already cached in UserData or requesting missing pictures, whose
 * replies arrive in OnAckGetPic. m_objActivity maps picture names to banners so those replies find
 * their target; the click handlers empty and null it before leaving the panel.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using LitJson;

public class ActivityInterface : MonoBehaviour
{
    public UIGrid m_objUIGrid;
    public GameObject m_objActivityPrefab;
    public UILabel m_labelServerTime;
    public UISprite m_objbackground_button_activity;
    public GameObject m_objButtonWelfare;
    public GameObject m_objButtonBlog;

    /// <summary>
    /// Keyed by each entry's Pic name. OnAckGetPic matches the last path segment of a downloaded
    /// URL against these keys.
    /// </summary>
    public Dictionary<string, GameObject> m_objActivity;
    private int m_n32Cnt;

    /// <summary>
    /// Set from the response's server time in Init, then advanced by one second per UpdateTime call
    /// instead of being read from the server again.
    /// </summary>
    private DateTime m_serverT; 
    /// <summary>
    /// The picture name is appended to this prefix for the request. OnAckGetPic later gets that
    /// name back from the URL's last segment.
    /// </summary>
    private string m_strPicPath = "/public/images/activity/";

    /// <summary>
    /// A language value other than these two leaves both buttons as they are set in the scene.
    /// </summary>
    public void Start()
    {
        if (LanguageSystem.Instance.CurrentLanguage == "en")
        {
            this.m_objButtonWelfare.SetActive(false);
            this.m_objButtonBlog.SetActive(true);
        }
        else if (LanguageSystem.Instance.CurrentLanguage == "chs")
        {
            this.m_objButtonWelfare.SetActive(true);
            this.m_objButtonBlog.SetActive(false);
        }
    }

    public void Enter()
    {
        // OnGetActivity dismisses the loading indicator whatever the outcome.
        HttpClient.Instance.Request("activity.php?do=ActivityInfo", null, OnGetActivity);
        UISystem.Instance.ShowLoading(this.gameObject);
    }
    private void OnGetActivity(Response ret)
    {
        UISystem.Instance.OnLoadOK(this.gameObject);
        if (ret.NetError || !ret.Success)
        {
            UISystem.Instance.OnLoadOK(this.gameObject);
            return;
        }
        Init(ret.Data, ret.ServerTime);
    }

    /// <summary>
    /// Driven by the InvokeRepeating started in Init: the first call comes one second after the
    /// initial ShowTime, then one call per second.
    /// </summary>
    private void UpdateTime()
    {
        m_serverT = m_serverT.AddSeconds(1.0f);
        ShowTime();
    }

    private void ShowTime()
    {
        // Month, day, hour, minute and second are zero-padded to two digits, the year is unpadded,
        // and two spaces separate the date from the time.
        m_labelServerTime.text = m_serverT.Year.ToString() + "/" + m_serverT.Month.ToString("00") + "/" + m_serverT.Day.ToString("00")
            + "  " + m_serverT.Hour.ToString("00") + ":" + m_serverT.Minute.ToString("00") + ":" + m_serverT.Second.ToString("00");
    }

    public void Init(JsonData res, DateTime t)
    {
        this.m_objActivity = new Dictionary<string, GameObject>();
        // Starts at the entry count and drops by one for each entry that has no Pic or has a
        // cached one. It ends at the number of entries whose picture was requested.
        m_n32Cnt = res.Count;
        m_objbackground_button_activity.spriteName = "button_rect_blue";

        m_serverT = t;
        ShowTime();
        this.InvokeRepeating("UpdateTime", 1f, 1f);

        for(int i = 0; i < res.Count; i ++)
        {
            GameObject activityPrefab = GameObject.Instantiate(m_objActivityPrefab) as GameObject;
            ActivityPrefab activity = activityPrefab.GetComponent<ActivityPrefab>();
            // Four-digit zero-padded names, for example index 12 becomes "0012", so the names sort
            // in response order.
            activityPrefab.name = i.ToString("0000");
            if (res[i].Contains("Url"))
            {
				activity.SetUrl(res[i]["Url"].ToString());
			}
            else
            {
               // A null URL leaves the banner's stored URL empty, so its detail click does
               // nothing.
               activity.SetUrl(null);
            }
           if (res[i].Contains("Pic"))
           {
               // A cached texture is shown at once with its button. Otherwise the picture is
               // requested and the button stays hidden until OnAckGetPic fills the banner.
               if (UserData.Instance.m_objTextureData.ContainsKey(res[i]["Pic"].ToString()))
               {
                   m_n32Cnt--;
                   activity.Init(UserData.Instance.m_objTextureData[res[i]["Pic"].ToString()]);
                   activity.SetButton(true);
                  
              }
               else
               {
                   HttpClient.Instance.Request(m_strPicPath + res[i]["Pic"].ToString(), OnAckGetPic);
                   activity.SetButton(false);
               }

               // This check runs after the request or cached Init above. A repeated Pic therefore
               // still sends a request, but its reply updates only the first banner with that
               // name.
               if (!m_objActivity.ContainsKey(res[i]["Pic"].ToString()))
               {
                   m_objActivity.Add(res[i]["Pic"].ToString(), activityPrefab);
               }
               else
               {
                   Destroy(activityPrefab);
                   continue;
               }
           }
            else
            {
                // Init(null) only enables the button, so the banner keeps the prefab's default
                // sprite.
                m_n32Cnt--;
                activity.Init(null);
                activity.SetButton(true);
            }
            // Reached only by kept banners; duplicates are destroyed and skipped before this
            // point.
            activityPrefab.transform.parent = m_objUIGrid.transform;
			activityPrefab.transform.localPosition = new Vector3(0, 0, -1);
			activityPrefab.transform.localScale = Vector3.one;
        }
        m_objUIGrid.Reposition();
    }


    /// <summary>
    /// Logs and drops failed replies. A texture is cached in UserData under the URL's last segment,
    /// split on both slash kinds. If the map still exists and holds that name, the texture is also
    /// shown on that banner.
    /// </summary>
    private void OnAckGetPic(WWW www)
    {
        if (false == string.IsNullOrEmpty(www.error))
        {
            DebugLog.Log(www.error);
            return;
        }
        // Each read of www.texture makes a new texture: one read serves the cache and the banner.
        Texture2D texture = www.texture;
        if(texture != null)
        {
            string[] strs = www.url.Split('/', '\\');
            string name = strs[strs.Length - 1];
            UserData.Instance.AddTexture(name, texture);
            if (m_objActivity != null)
            {
                if (m_objActivity.ContainsKey(name))
                {
                    ActivityPrefab activity = m_objActivity[name].GetComponent<ActivityPrefab>();
                    activity.Init(texture);
                	
                    activity.SetButton(true);
                }
            }
            else
            {
                DebugLog.Log("activity interface is destroy");
            }
        }
    }
  

    /// <summary>
    /// Emptying and nulling the map before leaving makes later picture replies skip the banners. An
    /// empty map is left in place rather than nulled. Both paths open the same layer.
    /// </summary>
    private void OnClickSignAward()
    {
        if (m_objActivity == null)
        {
            UISystem.Instance.Backward(this.gameObject);
            UISystem.Instance.CreateLayer("Activity/SignAwardInterface");
            return;
        }
    
        if (m_objActivity.Count > 0)
        {
            m_objActivity.Clear();
            m_objActivity = null;
        }
        UISystem.Instance.Backward(this.gameObject);
        UISystem.Instance.CreateLayer("Activity/SignAwardInterface");
    }

    private void OnClickActivity()
    {
    }

    /// <summary>
    /// Same teardown as OnClickSignAward, then opens the recharge store layer.
    /// </summary>
    private void OnClickBuy()
    {
        if (m_objActivity == null)
        {
            UISystem.Instance.Backward(this.gameObject);
            UISystem.Instance.CreateLayer("Store/Recharge");
            return;
        }
       
        if (m_objActivity.Count > 0)
        {
            m_objActivity.Clear();
            m_objActivity = null;
        }
        UISystem.Instance.Backward(this.gameObject);
        UISystem.Instance.CreateLayer("Store/Recharge");
    }
    /// <summary>
    /// Same teardown, but only steps back without opening another layer.
    /// </summary>
    private void OnClickClose()
    {
        if (m_objActivity == null)
        {
            UISystem.Instance.Backward(this.gameObject);
            return;
        }
       
        if (m_objActivity.Count > 0)
        {
            m_objActivity.Clear();
            m_objActivity = null;
        }
        UISystem.Instance.Backward(this.gameObject);
        
    }

    /// <summary>
    /// Same teardown, then opens the blog layer.
    /// </summary>
    private void OnClickSoftBlog()
    {
        if (m_objActivity == null)
        {
            UISystem.Instance.Backward(this.gameObject);
            UISystem.Instance.CreateLayer("Activity/SoftBlogInterface");
            return;
        }

        if (m_objActivity.Count > 0)
        {
            m_objActivity.Clear();
            m_objActivity = null;
        }
        UISystem.Instance.Backward(this.gameObject);
        UISystem.Instance.CreateLayer("Activity/SoftBlogInterface");
    }

    /// <summary>
    /// Same teardown, then opens the welfare layer.
    /// </summary>
    private void OnClickWelfare()
    {
        if (m_objActivity == null)
        {
            UISystem.Instance.Backward(this.gameObject);
            UISystem.Instance.CreateLayer("Activity/WelfareInterface");
            return;
        }

        if (m_objActivity.Count > 0)
        {
            m_objActivity.Clear();
            m_objActivity = null;
        }
        UISystem.Instance.Backward(this.gameObject);
        UISystem.Instance.CreateLayer("Activity/WelfareInterface");
    }
}
