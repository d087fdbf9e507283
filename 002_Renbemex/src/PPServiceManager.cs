/*
 * Process-wide holder for one PPConfigs and the user, payment and game-server services built from
 * it. Callers must call Init with a configuration first, then the matching Init…Service method,
 * before using a Get…Service method. Each getter throws if the configuration or its service has
 * not been set. Init and service creation run under a shared static lock.
 */
using System;
using Renbemex.Service;
using Renbemex.Service.Listener;
namespace Renbemex
{
		public class PPServiceManager
		{
				/// <summary>
				/// Created on the first GetInstance call and returned by every later call.
				/// </summary>
				private static PPServiceManager pPServiceManager;
				private PPConfigs configs;
				
				private UserService userService;
				private PaymentService paymentService;
				private GSService gsService;
				

				private  PPServiceManager ()
				{
				}

				public static PPServiceManager GetInstance ()
				{
						if (pPServiceManager == null)
								pPServiceManager = new PPServiceManager ();

						return	pPServiceManager;
				}

				public PPConfigs GetPPConfigs ()
				{
						checkPPConfigs ();
						return configs;
				}

				public UserService GetUserService ()
				{
						checkPPConfigs ();
						if (userService == null)
								throw new Exception ("UserService is not initialized, please call InitPPConfigs first");
						else
								return userService;
				}

				public PaymentService GetPaymentService ()
				{
						checkPPConfigs ();
						if (paymentService == null)
								throw new Exception ("PaymentService is not initialized, please call InitPPConfigs first");
						else
								return paymentService;
				}
				
				public GSService GetGSService(){
						checkPPConfigs ();
						if (gsService == null)
								throw new Exception ("GSService is not initialized, please call InitPPConfigs first");
						else
								return gsService;
				}

				/// <summary>
				/// Only the first non-null configuration is kept and later calls are ignored. A
				/// call with null leaves configs unset, so a later call can still set it.
				/// </summary>
				public void Init (PPConfigs m_configs)
				{
						lock (lockObj) {
								if (configs == null)
										configs = m_configs;
						}
				}

				/// <summary>
				/// Throws unless Init ran first. Each call replaces any earlier UserService with a
				/// new one bound to this listener; the other two Init methods below work the same
				/// way.
				/// </summary>
				public	void InitUserService (UserServiceListener m_userServiceListener)
				{
						lock (lockObj) {
								checkPPConfigs ();
								userService = new UserService (configs, m_userServiceListener);
						}
				}

				public	void InitPaymentService (PaymentServiceListener paymentServiceListener)
				{
						lock (lockObj) {
								checkPPConfigs ();
								paymentService = new PaymentService (configs, paymentServiceListener);
						}
				}
				
				
				public	void InitGSService (GSServiceListener gSServiceListener)
				{
						lock (lockObj) {
								checkPPConfigs ();
								gsService = new GSService (configs, gSServiceListener);
						}
				}

				/// <summary>
				/// Shared guard used by every getter and Init…Service method.
				/// </summary>
				private void checkPPConfigs ()
				{
						if (configs == null)
								throw new Exception ("PPConfigs is not initialized, please call InitPPConfigs first");
				}

				private static Object lockObj = new object ();
		}
}
