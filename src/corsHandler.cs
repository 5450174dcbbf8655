/*
 * Adds cross-origin headers around the self-hosted Web API pipeline. Requests without an Origin
 * header pass through untouched. Preflight OPTIONS requests are answered here with 200 and never
 * reach the inner handler. Other cross-origin requests run through the pipeline, and the
 * Allow-Origin header of the response is then rewritten to match the caller's origin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace FM220_SDK_service
{
    public class corsHandler : DelegatingHandler
    {
        const string Origin = "Origin";
        const string AccessControlRequestMethod = "Access-Control-Request-Method";
        const string AccessControlRequestHeaders = "Access-Control-Request-Headers";
        const string AccessControlAllowOrigin = "Access-Control-Allow-Origin";
        const string AccessControlAllowMethods = "Access-Control-Allow-Methods";
        const string AccessControlAllowHeaders = "Access-Control-Allow-Headers";
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            bool isCorsRequest = request.Headers.Contains(Origin);
            bool isPreflightRequest = request.Method == HttpMethod.Options;
            if (isCorsRequest)
            {
                if (isPreflightRequest)
                {
                    WriteLog.CreateLog("PreFlight call :-" + request.Method.ToString() + "  Headers:-" + request.Headers.ToString());
                    var response = new HttpResponseMessage(HttpStatusCode.OK);
                    // When the Origin header is the literal text null, the configured
                    // Program.allowedOrigin (default *) is sent instead of echoing it.
                    if (request.Headers.GetValues(Origin).First() == "null")
                    {
                        response.Headers.Add(AccessControlAllowOrigin, Program.allowedOrigin);
                    }
                    else
                        response.Headers.Add(AccessControlAllowOrigin, request.Headers.GetValues(Origin).First());
                    string accessControlRequestMethod = null;
                    // HttpHeaders.GetValues throws when the header is absent, so the catch leaves
                    // the method null and no Allow-Methods header is added.
                    try
                    {
                        accessControlRequestMethod = request.Headers.GetValues(
                        AccessControlRequestMethod).FirstOrDefault();
                    }
                    catch (Exception) { }

                    // This is a substring test on the comma-joined list; when it matches, such as
                    // for CAPTURE, exactly the requested method is echoed back.
                    if (accessControlRequestMethod != null &&
                       "RDSERVICE,CAPTURE,DEVICEINFO,INITIALIZE,APPREG,SETAPPREG,RESETAPPREG,CLAIMFM220,RELEASEFM220".Contains(accessControlRequestMethod))
                    {
                        response.Headers.Add(AccessControlAllowMethods, accessControlRequestMethod);
                    }

                    // All requested header names are joined with commas and echoed, so whatever
                    // headers the browser asks for are allowed.
                    string requestedHeaders = string.Empty;
                    if (request.Headers.Contains(AccessControlRequestHeaders))
                    {
                        requestedHeaders = string.Join(", ", request.Headers.GetValues(
                        AccessControlRequestHeaders));
                    }

                    if (!string.IsNullOrEmpty(requestedHeaders))
                    {
                        response.Headers.Add(AccessControlAllowHeaders, requestedHeaders);
                    }
                    if (request.Method.ToString().ToUpper().Equals("OPTIONS"))
                    {
                        if (request.RequestUri.Port >= 11200)
                            response.Headers.Add("LOCATION", request.RequestUri.Scheme + "://" + request.RequestUri.Authority);
                        else
                            response.Headers.Add("LOCATION", (new Uri("http://127.0.0.1:" + (Program.PortNo).ToString().Trim())).ToString());
                    }
                    // SendAsync must return a task, so the finished response is wrapped in an
                    // already completed one.
                    var tsc = new TaskCompletionSource<HttpResponseMessage>();
                    tsc.SetResult(response);
                    WriteLog.CreateLog("PreFlight Res :-" + response.Headers.ToString());
                    return tsc.Task;
                }
                WriteLog.CreateLog("Web Call :-" + request.Method.ToString() + "  Headers:-" + request.Headers.ToString());
                return base.SendAsync(request, cancellationToken)
                   .ContinueWith(t =>
                   {
                       var resp = t.Result;
                       string sentAllowOrigin = "";
                       // GetValues throws if the inner handler set no Allow-Origin header; the
                       // empty string then means none was sent.
                       try
                       {
                           sentAllowOrigin = resp.Headers.GetValues(AccessControlAllowOrigin).First();
                       }
                       catch { }
                       if (request.Headers.GetValues(Origin).First() == "null")
                       {
                           if (sentAllowOrigin != Program.allowedOrigin)
                           {
                               resp.Headers.Add(AccessControlAllowOrigin, Program.allowedOrigin);
                           }
                       }
                       else
                       {
                           if (sentAllowOrigin == Program.allowedOrigin)
                           {
                               resp.Headers.Remove(AccessControlAllowOrigin);
                           }
                           resp.Headers.Add(AccessControlAllowOrigin, request.Headers.GetValues(Origin).First());
                       }
                       return resp;
                   });
            }
            // Requests without an Origin header go to the inner handler with no header changes.
            return base.SendAsync(request, cancellationToken);
        }


    }
}
