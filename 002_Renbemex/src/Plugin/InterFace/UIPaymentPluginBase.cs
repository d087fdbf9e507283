using System;
using Renbemex.Plugin.InterFace;
using Renbemex.Utils;
using Renbemex.Model;

namespace Renbemex.Plugin.InterFace
{
    /// <summary>
    /// UI界面的支付方式
    /// </summary>
    public abstract class UIPaymentPluginBase<T> : PaymentPluginBase where T:Param_spec_base
    {
        /// <summary>
        /// UIPaymentPluginBase: pay stores the callback and shows the UI. The UI must set
        /// Param_spec and then call PayCommit, which sends the payment.
        /// </summary>
        protected String type; //支付方式的ID
        /// <summary>
        /// 支付回调
        /// </summary>
        protected Action<ServerResultMsg> callBack;
        /// <summary>
        /// 特指的参数
        /// </summary>
        public T Param_spec;

        /// <summary>
        /// 展示支付界面
        /// 确定支付按钮调用 PayCommit()
        /// 确定支付按钮前 pp.Param_spec 设置支付参数
        /// </summary>
        public abstract void showUI();
        
        /// <summary>
        /// 提交参数并且完成支付
        /// </summary>
        public abstract void PayCommit();

        public override void pay(Action<ServerResultMsg> callBack)
        {
            // Must be set before showUI, because a UI that commits at once calls PayCommit, and
            // PayCommit uses the callback.
            this.callBack = callBack;
            showUI();
        }

    }
}
