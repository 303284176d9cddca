/*
 * Builds the Unity container at startup: it initializes Redis, maps each interface to its
 * implementation, and installs the container as the MVC dependency resolver so that controllers
 * receive these types.
 */
using PaymentGateway.Handler;
using PaymentGateway.Repository;
using Shared.DbCalls;
using Shared.Helper;

using System.Web.Mvc;

using PaymentGateway.Helper;

using Unity;
using Unity.Mvc5;

namespace PaymentGateway
{
    public static class UnityConfig
    {
        public static void RegisterComponents()
        {
			var container = new UnityContainer();
            RedisProvider.InitializeRedis();
            // With no lifetime manager given, Unity creates a new instance on every resolve.
            container.RegisterType<IBadRequestCounter, BadRequestCounter>();
            container.RegisterType<IShortUrl, ShortURL>();
            container.RegisterType<IWhatsAppMessage, WhatsAppMessage>();
            container.RegisterType<IEmailHelper, EmailHelper>();
            container.RegisterType<IDbCalls, DbCalls>();
            container.RegisterType<ICcAvenueHelper, CcAvenueHelper>();
            container.RegisterType<IAuditTrial, AuditTrial>();
            container.RegisterType<IEncryptDecrypt, EncryptDecrypt>();
            container.RegisterType<IRedisHelper, RedisConnectorHelper>();

            // From here on, MVC resolves controller dependencies through this container.
            DependencyResolver.SetResolver(new UnityDependencyResolver(container));
        }
    }
}
