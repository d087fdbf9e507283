/*
 * Base for payment plugins: init stores a parameter dictionary that each subclass's pay reads.
 */
using System;
using System.Collections.Generic;
using Renbemex.Model;

namespace Renbemex.Plugin.InterFace
{
    public abstract class PaymentPluginBase
    {
        protected Dictionary<string, object> parm;

        public abstract void pay(Action<ServerResultMsg> callBack);

        public void init(Dictionary<string, object> parm)
		{
            // Keeps the reference itself, so changes made by either the caller or the plugin are
            // seen by both.
            this.parm = parm;
		}
    }
}
