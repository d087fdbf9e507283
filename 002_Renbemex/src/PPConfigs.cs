/*
 * Holds the per-game client settings (game name, client type, release channel, language) together
 * with the static server endpoints that the services post to.
 */
using Renbemex.Enum;
namespace Renbemex
{
		public class PPConfigs
		{
				public string gameName;
				public ClientType clientType;
				public ReleaseChannel releaseChannel;
				public Language locale;
				
				//服务器中心接口
				public static 	string PP_SERVER_URL= "https://platform.example/pp/httpService.do";
				//网银支付中转界面
				public static 	 string PP_PaymentWebUrl = "https://pay.platform.example/pp/v2Pay.do";
				//网页登陆界面
				public static	 string PP_LoginWebUrl = "https://platform.example/pp/start.do";	
				//支付Form界面
				public static	 string PP_PaymentUrl = "https://platform.example/pp/pay.do";

				/**
					配置参数成功后初始化客户端
					gameName 游戏名称。
					clientType 客户端类型
					releaseChannel 发行渠道，在平台能根据渠道设置下载链接。
				*/
				public void init (string gameName,Language locale)
				{
						// The short overload fixes the client type to wp8 and the release channel
						// to winPhone.
						init (gameName, ClientType.wp8 , ReleaseChannel.winPhone,locale);
				}

				/// <summary>
				/// Overwrites all four fields on every call and checks none of them, so whatever is
				/// passed ends up in the request parameters.
				/// </summary>
				public void init (string gameName, ClientType clientType, ReleaseChannel releaseChannel,Language locale)
				{
						this.gameName=gameName;
						this.clientType=clientType;
						this.releaseChannel=releaseChannel;
						this.locale = locale;
				} 
		}
}
