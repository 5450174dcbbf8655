using System;
using System.ServiceProcess;
using System.Web.Http.SelfHost;
using FM220_SDK_service;

namespace RDServices
{
    /// <summary>
    /// The Windows service: while it runs, Web API answers on loopback over HTTP and HTTPS.
    /// </summary>
    public class Fm220_Service : ServiceBase
    {
        private HttpSelfHostServer httpServer;
        private HttpSelfHostServer httpsServer;

        public Fm220_Service()
        {
            ServiceName = "SOLVEMEX_FM220_RDSERVICE";
        }

        protected override void OnStart(string[] args)
        {
            Program.PortNo = 11100;
            string httpAddress = "http://127.0.0.1:" + Program.PortNo;
            // 11200 must match the port the installer binds the certificate to.
            string httpsAddress = "https://127.0.0.1:11200";
            httpServer = OpenServer(new HttpSelfHostConfiguration(httpAddress));
            httpsServer = OpenServer(new MyHttpsSelfHostConfiguration(httpsAddress));
            WriteLog.CreateLog("Service listening on " + httpAddress + " and " + httpsAddress);
        }

        protected override void OnStop()
        {
            httpServer.CloseAsync().Wait();
            httpsServer.CloseAsync().Wait();
        }

        private static HttpSelfHostServer OpenServer(HttpSelfHostConfiguration config)
        {
            // Mono's HTTP channel holds a pool thread for each request it waits for; the default
            // limit (100 a processor) starves the pool and HTTPS answers take many seconds.
            config.MaxConcurrentRequests = 2;
            AttributeRoutingConfig.RegisterRoutes(config);
            // The handler added last runs outermost here: corsHandler must see CustomHeaderHandler's
            // response, and its preflight answer must not pass through CustomHeaderHandler.
            config.MessageHandlers.Add(new CustomHeaderHandler());
            config.MessageHandlers.Add(new corsHandler());
            HttpSelfHostServer server = new HttpSelfHostServer(config);
            while (true)
            {
                try
                {
                    server.OpenAsync().Wait();
                    return server;
                }
                catch (AggregateException e) when (e.InnerException is NullReferenceException)
                {
                    // Mono's channel listener now and then loses the first channel it accepts (a
                    // race in its BeginAcceptChannel); closing and opening again gets past it.
                    server.CloseAsync().Wait();
                }
            }
        }
    }
}
