/*
 * Starts the service once for the test class through its protected OnStart, then sends real
 * requests to the loopback HTTP and HTTPS ports and checks the CORS and service headers, the
 * request log and the shutdown. RunningService is the shared fixture whose constructor starts the
 * service; the StopLast orderer makes the test that stops it run after the others. Parallel runs
 * are disabled because every test uses the same listening ports and the static Program fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using FM220_SDK_service;
using RDServices;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FM220_SDK_service.Tests
{
    internal static class Host
    {
        public const string Http = "http://127.0.0.1:11100/";
        public const string Https = "https://127.0.0.1:11200/";

        // The service's own certificate is self-signed, so only this client accepts it.
        private static readonly HttpClient client = new HttpClient(new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => true
        });

        public static void Call(Fm220_Service service, string name)
        {
            // OnStart takes a string[] argument and OnStop takes none, so only OnStart gets an
            // argument array; any other name is invoked with no arguments.
            object[] args = name == "OnStart" ? new object[] { new string[0] } : new object[0];
            typeof(Fm220_Service).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
        }

        public static HttpResponseMessage Send(HttpMethod method, string url, params string[] headers)
        {
            var request = new HttpRequestMessage(method, url);
            for (int i = 0; i < headers.Length; i += 2)
            {
                // Skipping validation lets values such as the literal origin "null" and the custom
                // method "CAPTURE" go out unchanged.
                request.Headers.TryAddWithoutValidation(headers[i], headers[i + 1]);
            }
            // Blocking on Result wraps any transport failure in an AggregateException, which
            // StopClosesThePorts relies on.
            return client.SendAsync(request).Result;
        }

        public static string[] Values(HttpResponseMessage response, string header)
        {
            // GetValues throws when the header is absent, so an absent header yields an empty
            // array, which Assert.Empty then accepts.
            return response.Headers.Contains(header) ? response.Headers.GetValues(header).ToArray() : new string[0];
        }
    }

    public class RunningService : IDisposable
    {
        public readonly Fm220_Service Service = new Fm220_Service();

        public RunningService()
        {
            Host.Call(Service, "OnStart");
        }

        public void Dispose()
        {
            Host.Call(Service, "OnStop");
        }
    }

    // Mono's self-host is started once a process: the test that stops it runs last.
    public class StopLast : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            // OrderBy on a bool puts false before true, so only the stop test moves to the end;
            // the stable sort keeps the rest in their given order.
            return testCases.OrderBy(test => test.TestMethod.Method.Name == "StopClosesThePorts");
        }
    }

    /// <summary>
    /// The orderer is found by its full type name and assembly name as strings, so renaming either
    /// breaks the ordering.
    /// </summary>
    [TestCaseOrderer("FM220_SDK_service.Tests.StopLast", "FM220_SDK_service.Tests")]
    public class JobTests : IClassFixture<RunningService>
    {
        private readonly RunningService running;

        public JobTests(RunningService running)
        {
            this.running = running;
        }

        [Fact]
        public void StopClosesThePorts()
        {
            Assert.Equal(new[] { "*" }, Host.Values(Host.Send(HttpMethod.Get, Host.Http), "Access-Control-Allow-Origin"));
            Assert.Equal(new[] { "*" }, Host.Values(Host.Send(HttpMethod.Get, Host.Https), "Access-Control-Allow-Origin"));
            Host.Call(running.Service, "OnStop");
            // Once OnStop has closed the listener, the refused connection surfaces as an
            // HttpRequestException inside the AggregateException.
            var refused = Assert.Throws<AggregateException>(() => Host.Send(HttpMethod.Get, Host.Http));
            Assert.IsType<HttpRequestException>(refused.InnerException);
        }

        [Fact]
        public void PreflightIsAnsweredByCorsHandler()
        {
            // A preflight is expected to echo the caller's origin, method and headers, carry the
            // request URI as Location, and have no Cache-Control.
            var response = Host.Send(HttpMethod.Options, Host.Http, "Origin", "http://a.test",
                "Access-Control-Request-Method", "CAPTURE", "Access-Control-Request-Headers", "X-Pid");
            Assert.Equal(200, (int)response.StatusCode);
            Assert.Equal(new[] { "http://a.test" }, Host.Values(response, "Access-Control-Allow-Origin"));
            Assert.Equal(new[] { "CAPTURE" }, Host.Values(response, "Access-Control-Allow-Methods"));
            Assert.Equal(new[] { "X-Pid" }, Host.Values(response, "Access-Control-Allow-Headers"));
            Assert.Equal(new Uri(Host.Http), response.Headers.Location);
            Assert.Empty(Host.Values(response, "Cache-Control"));

            // An origin of "null" is expected to get Program.allowedOrigin instead, and a PATCH
            // request gets no Access-Control-Allow-Methods.
            response = Host.Send(HttpMethod.Options, Host.Http, "Origin", "null", "Access-Control-Request-Method", "PATCH");
            Assert.Equal(new[] { Program.allowedOrigin }, Host.Values(response, "Access-Control-Allow-Origin"));
            Assert.Empty(Host.Values(response, "Access-Control-Allow-Methods"));
        }

        [Fact]
        public void CallGetsTheCallersOriginOnce()
        {
            var response = Host.Send(HttpMethod.Get, Host.Http, "Origin", "http://a.test");
            Assert.Equal(new[] { "http://a.test" }, Host.Values(response, "Access-Control-Allow-Origin"));
            response = Host.Send(HttpMethod.Get, Host.Http, "Origin", "null");
            Assert.Equal(new[] { Program.allowedOrigin }, Host.Values(response, "Access-Control-Allow-Origin"));
        }

        [Fact]
        public void EveryResponseGetsTheServiceHeaders()
        {
            // Clearing the flag first proves that this request's handling sets it back to true.
            Program.closeIIScon[Program.iisSocPtr] = false;
            var response = Host.Send(HttpMethod.Get, Host.Http);
            Assert.Equal(new[] { "*" }, Host.Values(response, "Access-Control-Allow-Origin"));
            Assert.True(response.Headers.CacheControl.NoCache);
            Assert.True(response.Headers.ConnectionClose);
            // A plain GET gets no Location, while an OPTIONS request and a GET in test mode both
            // get the request URI.
            Assert.Null(response.Headers.Location);
            Assert.True(Program.closeIIScon[Program.iisSocPtr]);

            Assert.Equal(new Uri(Host.Http), Host.Send(HttpMethod.Options, Host.Http).Headers.Location);
            Program.test_mode = true;
            try
            {
                Assert.Equal(new Uri(Host.Http), Host.Send(HttpMethod.Get, Host.Http).Headers.Location);
            }
            finally
            {
                // Restored in finally so that a failed assertion does not leave test mode on for
                // later tests.
                Program.test_mode = false;
            }
        }

        [Fact]
        public void HttpsAnswersThroughTheSamePipeline()
        {
            var response = Host.Send(HttpMethod.Get, Host.Https);
            Assert.Equal(new[] { "*" }, Host.Values(response, "Access-Control-Allow-Origin"));
            Assert.True(response.Headers.CacheControl.NoCache);
            Assert.True(response.Headers.ConnectionClose);
            Assert.Equal(new Uri(Host.Https), Host.Send(HttpMethod.Options, Host.Https).Headers.Location);
        }

        [Fact]
        public void RequestsAreLogged()
        {
            // A fresh path makes the log check match this request and not a line written by an
            // earlier run.
            string path = "log-" + Guid.NewGuid().ToString("N");
            Host.Send(HttpMethod.Get, Host.Http + path);
            Assert.Contains("Processing request :- GET", File.ReadAllText(@"C:\PririDex\FM220_RD_Log"));
            Assert.Contains(path, File.ReadAllText(@"C:\PririDex\FM220_RD_Log"));
            // An empty message is expected to make CreateLog return false.
            Assert.False(WriteLog.CreateLog(""));
        }
    }
}
