/*
 * Keeps one persistent controller GameObject that receives string messages. It passes each message
 * to the handlers subscribed on HanddelCallBackMessageDelegate, which the plugin classes use to
 * get replies. Current creates the controller on first use while the application is playing, and
 * Awake takes over when a controller is created any other way.
 */
using System;
using UnityEngine;
using MiniJSON;
using Renbemex.Model;
using System.Net.Sockets;
using Renbemex.Utils;

namespace Renbemex
{
    public class PPServiceManagerController : MonoBehaviour
    {
        private static PPServiceManagerController _current;
        private PPServiceManager ppServiceManager;
        private static bool initialized;

        public Action<String> HanddelCallBackMessageDelegate;

        void Start()
        {
            name = "PPServiceManagerController";
        }

        public static PPServiceManagerController Current
        {
            get
            {
                Initialize();
                return _current;
            }
        }

        static void Initialize()
        {
            if (!initialized)
            {

                // Outside play mode nothing is created and initialized stays false, so Current
                // returns null until a later call during play.
                if (!Application.isPlaying)
                    return;
                initialized = true;
                var controllerObject = new GameObject("PPServiceManagerController");
                // AddComponent runs Awake right away, which already sets _current and initialized;
                // the manager is attached afterwards.
                _current = controllerObject.AddComponent<PPServiceManagerController>();
                _current.ppServiceManager = PPServiceManager.GetInstance();
            }
        }

        void Awake()
        {
            _current = this;
            initialized = true;
            DontDestroyOnLoad(gameObject);
        }

        public void HanddelCallBackMessage(String Message) 
        {
            try
            {
                if (HanddelCallBackMessageDelegate!=null)
                {
                    // If one handler throws, the error is logged and the remaining handlers in the
                    // invocation list do not run for this message.
                    HanddelCallBackMessageDelegate( Message);
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
        }
    }
}
