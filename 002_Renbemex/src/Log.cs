/*
 * Holds two static delegates that write to the Unity console; ErrorHandle prints an exception's
 * message and swallows any failure while doing so.
 */
using System;
using UnityEngine;

namespace Renbemex
{
    public class Log
    {
        public static Action<Exception> ErrorHandle = (e) =>
        {
            try
            {

                Debug.Log(e.Message);


            }
            catch { }
        };
        public static Action<string> LogMessage = (message) =>
        {
            Debug.Log(message);
        };

    }
}
