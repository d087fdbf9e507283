/*
 * Abstract payment plugin base that keeps the payment channel id given to its constructor in type
 * for subclasses.
 */
using System;
using Renbemex.Service.ServerLayer;
using MiniJSON;
using Renbemex.Utils;
using Renbemex.Model;

namespace Renbemex.Plugin.InterFace
{
    public abstract class WebPayPluginBase : PaymentPluginBase
    {
        protected String type;
        public WebPayPluginBase(String type)
        {
            this.type = type;
        }
    }
}
