/*
 * Registers attribute-defined Web API routes on a self-host configuration by handing the
 * configuration to the AttributeRouting library.
 */
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceProcess;
using System.Web.Http;
using System.Web.Http.SelfHost;
using System.Security;
using System.Security.Principal;
using System.Runtime.ExceptionServices;
using System.Runtime.Remoting.Contexts;
using System.Net.Sockets;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using AttributeRouting.Web.Http;
using AttributeRouting.Web.Http.SelfHost;
using AttributeRouting;
using AttributeRouting.Web;

namespace FM220_SDK_service
{
    public static class AttributeRoutingConfig
    {
        public static void RegisterRoutes(HttpSelfHostConfiguration config)
        {
            // MapHttpAttributeRoutes adds to config.Routes a route for each route attribute the
            // library finds on controller actions, rather than relying on convention-based route
            // templates.
            config.Routes.MapHttpAttributeRoutes();
        }

    }
}
