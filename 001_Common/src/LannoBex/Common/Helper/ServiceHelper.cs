/*
 * Finds installed Windows services by service name or display name, and reports whether a named
 * service is running. Both sides pass through TrimInLine and ToUpperEng before comparing. The
 * first service that is equal wins, or, with useEquals false, the first that starts with the given
 * text.
 */
using LannoBex.Common.Extensions;
using System.Linq;
using System.ServiceProcess;

namespace LannoBex.Common.Helper
{
    public class ServiceHelper : Singleton<ServiceHelper>
    {   
        public ServiceController GetServiceByName(string serviceName, bool useEquals = true)
        {
            // Execute the command to get the service information
            ServiceController[] services = ServiceController.GetServices();

            // With useEquals false, a short prefix can match several services, and the first in
            // GetServices order is returned.
            if (useEquals) return services.FirstOrDefault(x => x.ServiceName.TrimInLine().ToUpperEng() == serviceName.TrimInLine().ToUpperEng());
            else return services.FirstOrDefault(x => x.ServiceName.TrimInLine().ToUpperEng().StartsWith(serviceName.TrimInLine().ToUpperEng()));

        }
        public ServiceController GetServiceByDisplayName(string serviceName, bool useEquals = true)
        {
            // Execute the command to get the service information
            ServiceController[] services = ServiceController.GetServices();

            if (useEquals) return services.FirstOrDefault(x => x.DisplayName.TrimInLine().ToUpperEng() == serviceName.TrimInLine().ToUpperEng());
            else return services.FirstOrDefault(x => x.DisplayName.TrimInLine().ToUpperEng().StartsWith(serviceName.TrimInLine().ToUpperEng()));
        }
        public bool IsServiceRunning(string serviceName)
        {
            // Exact-name lookup through the singleton. The using disposes the returned controller
            // and accepts null.
            using var service = ServiceHelper.Instance.GetServiceByName(serviceName);

            if (service == null) return false;

            // Check if the service status is 'Running'
            return service.Status == ServiceControllerStatus.Running;
        }
    }
}
