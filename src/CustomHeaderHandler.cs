/*
 * Post-processes each response passing through this handler. Once the inner handlers finish, it
 * adds CORS, cache and connection headers, and sometimes a LOCATION header. It also forces an XML
 * content type, logs the request and response, and flags for closing the connection slot recorded
 * in Program.iisSocPtr.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http.Headers;

namespace FM220_SDK_service
{
    public class CustomHeaderHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = new HttpResponseMessage();
            // The slot index is parked in a header on a scratch response, so the continuation uses
            // the value Program.iisSocPtr had when SendAsync was entered rather than whatever it
            // holds once the inner handlers complete.
            response.Headers.Add("SocID", Program.iisSocPtr.ToString());
            
            return base.SendAsync(request, cancellationToken).ContinueWith(task =>
            {
                int iisSocPtr = Convert.ToInt32(response.Headers.GetValues("SocID").First());
                // The scratch response is discarded here for the real one; task.Result rethrows if
                // the inner pipeline faulted.
                response = task.Result;

                response.Headers.Add("Access-Control-Allow-Origin", Program.allowedOrigin);
                response.Headers.Add("CACHE-CONTROL", "no-cache");
                if (request.Method.ToString().ToUpper().Equals("OPTIONS") || Program.test_mode)
                {
                    if (request.RequestUri.Port >= 11200 )
                    {
                        response.Headers.Add("LOCATION", request.RequestUri.Scheme + "://" + request.RequestUri.Authority);
                    }
                    else
                    {
                        response.Headers.Add("LOCATION", (new Uri("http://127.0.0.1:" + Program.PortNo.ToString().Trim())).ToString());
                    }
                }
                response.Headers.Add("CONNECTION", "close");
                // Marks the slot captured at entry for closing, matching the CONNECTION: close
                // header above.
                Program.closeIIScon[iisSocPtr] = true;
                if (response.Content != null)
                {
                    response.Content.Headers.ContentType.MediaType = "text/xml";
                    response.Content.Headers.ContentType.CharSet = "utf-8";
                }
                WriteLog.CreateLog("Processing request :- " + request.Method + " Headers:- " + request.Headers.ToString() + " URI:-" + request.RequestUri);
                WriteLog.CreateLog("Processing response :- " + response.Headers.ToString() + " content:-" + (response.Content != null ? response.Content.ToString() : ""));
                return response;
            });
        }
    }
}
