/*
 * Self-host configuration that switches the underlying HTTP binding to transport security, so the
 * Web API host is served over HTTPS at the given base address.
 */
using System;
using System.Web.Http;
using System.Web.Http.SelfHost;
using System.Net.Http;
using System.ServiceModel;
using System.Web.Http.SelfHost.Channels;
using System.ServiceModel.Channels;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;

namespace FM220_SDK_service
{
    public class MyHttpsSelfHostConfiguration : HttpSelfHostConfiguration
    {
        public MyHttpsSelfHostConfiguration(string baseAddress)
            : base(baseAddress)
        {
        }
        public MyHttpsSelfHostConfiguration(Uri baseAddress)
            : base(baseAddress)
        {
        }
        protected override BindingParameterCollection OnConfigureBinding(HttpBinding httpBinding)
        {
            //Configure HTTPS here
            httpBinding.Security.Mode = HttpBindingSecurityMode.Transport;
            WriteLog.CreateLog("HTTPS binding done");
            // The security mode is set before calling the base method so that the binding
            // parameters it builds already reflect HTTPS.
            return base.OnConfigureBinding(httpBinding);
        }
    }        
}
