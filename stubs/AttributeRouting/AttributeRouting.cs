// Stand-in for the AttributeRouting package, which no registry here serves. It holds only what
// the service calls: MapHttpAttributeRoutes maps a Web API route for each controller action that
// declares one with HttpRouteAttribute.
using System;
using System.Linq;
using System.Reflection;
using System.Web.Http;

namespace AttributeRouting.Web.Http
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class HttpRouteAttribute : Attribute
    {
        public HttpRouteAttribute(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }
    }
}

namespace AttributeRouting.Web.Http.SelfHost
{
    public static class HttpRouteCollectionExtensions
    {
        /// <summary>
        /// Maps every HttpRouteAttribute on the actions of the ApiControllers in the loaded
        /// assemblies, with the controller and the action as the route's defaults.
        /// </summary>
        public static void MapHttpAttributeRoutes(this HttpRouteCollection routes)
        {
            var controllers = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(assembly => assembly.GetTypes())
                .Where(type => typeof(ApiController).IsAssignableFrom(type) && !type.IsAbstract);
            foreach (Type controller in controllers)
            {
                string controllerName = controller.Name.EndsWith("Controller")
                    ? controller.Name.Substring(0, controller.Name.Length - "Controller".Length)
                    : controller.Name;
                foreach (MethodInfo action in controller.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    foreach (HttpRouteAttribute route in action.GetCustomAttributes(typeof(HttpRouteAttribute), true))
                    {
                        routes.MapHttpRoute("AttributeRoute" + routes.Count, route.Url,
                            new { controller = controllerName, action = action.Name });
                    }
                }
            }
        }
    }
}
