// Stands in for the host API: the typed form of IServiceProvider.GetService.
using System;

namespace Spotfire.Dxp.Framework.Services
{
    public static class ServiceProviderExtensions
    {
        public static T GetService<T>(this IServiceProvider serviceProvider) where T : class
        {
            return serviceProvider.GetService(typeof(T)) as T;
        }
    }
}
