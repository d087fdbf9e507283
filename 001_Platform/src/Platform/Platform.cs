/*
 * Wraps one Android Java plugin class so game code can call its init, login, logout, pay, quit,
 * webview, file-reading and Weibo-sharing methods. Each wrapper fetches the class's static
 * "platform" object and invokes a Java method by name, passing its arguments through unchanged.
 * Nothing comes back directly because every wrapper returns void. The arguments named callback or
 * objGame are handed to the Java side as plain strings. One shared Platform is reached through
 * GetInstance.
 */
using UnityEngine;
namespace Platform {
    public class Platform { 
        //渠道
        public string Channel_PassPort = "passport";
        public string Channel_TXWY = "txwy";


        private AndroidJavaClass _androidJavaClassInstance;
        /// <summary>
        /// Only the Java class handle is cached here. The "platform" object is fetched again on
        /// every call.
        /// </summary>
        private AndroidJavaClass AndroidJavaClassInstance {
            get {
                if (_androidJavaClassInstance == null) {
                    // The class is looked up on first use rather than at construction, so building
                    // a Platform does not touch Java.
                    _androidJavaClassInstance = new AndroidJavaClass("com.raldarex.unityplugin.Platform");
                }
                return _androidJavaClassInstance;
            }
        }

        //单例
        public static Platform instance_ = null;
        /// <summary>
        /// The instance is created on the first call. Because instance_ is a public field, other
        /// code can replace it.
        /// </summary>
        public static Platform GetInstance() {
            if (instance_ == null) {
                instance_ = new Platform();
            }
            return instance_;
        }
        //读取文件
        public void ReadFile(string fileName, string objGame, string callback) {
            AndroidJavaClassInstance.GetStatic<AndroidJavaObject>("platform").Call("ReadFile", new object[] { fileName, objGame, callback });
        }

        //初始化
        private string channel_, appId_, appKey_, appSecret_, gameObj;

        /// <summary>
        /// The values are stored in fields first, then all six are forwarded to Java in the same
        /// order as the parameters.
        /// </summary>
        public void Init(string channel, string appId, string appKey, string appSecret, string gameObj, string callback) {
            this.channel_ = channel;
            this.appId_ = appId;
            this.appKey_ = appKey;
            this.appSecret_ = appSecret;
            this.gameObj = gameObj;
            AndroidJavaClassInstance.GetStatic<AndroidJavaObject>("platform").Call("Init", new object[] { channel, appId, appKey, appSecret, gameObj, callback });
        }

        //登入
        public void Login(string callback) {
            AndroidJavaClassInstance.GetStatic<AndroidJavaObject>("platform").Call("Login", new object[] { callback });
        }

        //登出
        public void Logout(string callback) {
            AndroidJavaClassInstance.GetStatic<AndroidJavaObject>("platform").Call("Logout", new object[] { callback });
        }
        //支付
        public void Pay(string payJsonInfo, string callback) {
            AndroidJavaClassInstance.GetStatic<AndroidJavaObject>("platform").Call("Pay", new object[] { payJsonInfo, callback });
        }
        //退出
        public void Quit(string callback) {
            AndroidJavaClassInstance.GetStatic<AndroidJavaObject>("platform").Call("Quit", new object[] { callback });
        }
        //打开网页
        public void OpenWebview(string strUrl) {          
            // Call resolves methods by exact name, so the lowercase "openWebview" and
            // "shareToWeibo" must match the Java declarations.
            AndroidJavaClassInstance.GetStatic<AndroidJavaObject>("platform").Call("openWebview",new object[]{strUrl});
            
        }
          //分享微博
        public void ShareWeibo(string strMsg,string objName,string callback)
        {
              AndroidJavaClassInstance.GetStatic<AndroidJavaObject>("platform").Call("shareToWeibo", new object[]{ strMsg,objName,callback});
        }
    }
}
