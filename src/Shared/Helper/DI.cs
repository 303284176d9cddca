/*
 * Fetches an instance of T from whatever resolver MVC's DependencyResolver.Current holds.
 */
using System.Web.Mvc;

namespace Shared.Helper
{
    public static class DI
    {
        public static T GetService<T>()
        {
            return DependencyResolver.Current.GetService<T>();
        }
    }
}
