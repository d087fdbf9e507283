/*
 * Opens a URL in an Android web view or browser from Unity's main loop. OpenWebView and
 * OpenWebBrowser only record the path and a mode flag; the next Update makes the Java call and
 * resets the flag. The instance lives on a GameObject named Loom, created on first use. The
 * remaining interface members are empty.
 */
using System;
using Renbemex.Utils;
using Renbemex.Plugin.InterFace;
using UnityEngine;
using Renbemex.Enum;
using Renbemex.Model;

namespace Renbemex.Plugin
{
    public class WebViewPlugin : MonoBehaviour, IWebViewPlugin
    {
        public static WebViewPlugin getInstance()
        {
            if (current == null)
            {
                Initialize();
            }
            return current;
        }

        public static void Initialize()
        {
            if (current == null)
            {
                GameObject g = new GameObject("Loom");
                current = g.AddComponent<WebViewPlugin>();
            }
        }

        /// <summary>
        /// 0 means nothing pending, 1 a web view and 2 a browser. Update clears it after each
        /// attempt, even when the Java call throws.
        /// </summary>
        private int flag = 0;
        private static WebViewPlugin current;

        private string path;
        /// <summary>
        /// The Java call happens in Update, on Unity's main thread, not in the caller. If both open
        /// methods run before one Update, only the last path and mode are used.
        /// </summary>
        void Update()
        {
            if (flag == 1)
            {
                try
                {
                    AndroidJavaClass ajc = new AndroidJavaClass("com.Renbemex.Unity.UnityInterFace");
                    AndroidJavaObject myObj = ajc.GetStatic<AndroidJavaObject>("current");
                    myObj.Call("OpenWebView", path);

                }
                catch (Exception e)
                {
                    Debug.Log(e.Message, PPServiceManagerController.Current);
                }

                flag = 0;
            }
            else if(flag==2)
            {
                try
                {
                    AndroidJavaClass ajc = new AndroidJavaClass("com.Renbemex.Unity.UnityInterFace");
                    AndroidJavaObject myObj = ajc.GetStatic<AndroidJavaObject>("current");
                    myObj.Call("OpenWebBrowser",path);
                }
                catch (Exception e)
                {
                    Debug.Log(e.Message, PPServiceManagerController.Current);
                }
                flag = 0;
            }
        }
             
        public void OpenWebView(string path)
        {
            this.path = path;
            flag = 1;
        }

        public void OpenWebBrowser(string path)
        {
            this.path = path;
            flag = 2;
        }
        #region IWebViewPlugin 成员

        public void DestroyWebView()
        {
            
        }

        public void Show()
        {
           
        }

        public void Hide()
        {
           
        }

        public void SetOrientation()
        {
            
        }

        public void BindScriptNotifyHandler(Action<string> handler)
        {
      
        }

        /// <summary>
        /// Always false, since this class keeps no visibility state.
        /// </summary>
        public bool isVisible()
        {
            return false;
            
        }

        public void ResetLayout(OrientationType po, double left, double top)
        {
            
        }

        public void ClearCookiesAsync()
        {
           
        }

        #endregion

      
    }
}
