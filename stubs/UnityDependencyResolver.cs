// Stand-in for Unity.Mvc5's UnityDependencyResolver (not served on NuGet): MVC asks the Unity container for its services.
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using Unity;

namespace Unity.Mvc5
{
    public class UnityDependencyResolver : IDependencyResolver
    {
        private readonly IUnityContainer container;

        public UnityDependencyResolver(IUnityContainer container)
        {
            this.container = container;
        }

        public object GetService(Type serviceType)
        {
            // A concrete class that fails to resolve throws here, whereas Unity.Mvc5 returns null
            // for anything but controllers.
            if (serviceType.IsClass && !serviceType.IsAbstract || container.IsRegistered(serviceType))
            {
                return container.Resolve(serviceType);
            }
            return null;
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            return container.ResolveAll(serviceType);
        }
    }
}
