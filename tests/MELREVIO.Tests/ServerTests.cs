/*
 * Exercises RestService, the API wrappers, ConCheck and Logger against the CisStub server with the
 * server up, down, at a bad address and silent. UseApi sets the static route prefix and timeout
 * each test needs, because both keep their values between tests; FreeApi gives an address that has
 * no server yet. LogEntries flattens the array bodies of every CIS_Sys/Log post recorded in
 * CisStore, so an entry is found whichever post carried it.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using CisStub;
using Cyrotor.Services;
using MELREVIO.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MELREVIO.Tests
{
    public class ServerTests
    {
        // RestService is static and the App sets it at startup: each test sets what it needs.
        static void UseApi(string routePrefix, int timeoutSeconds = 10)
        {
            RestService.RoutePrefix = routePrefix;
            // Seconds; the silent-listener test passes 1 so the check times out quickly.
            RestService.RestServiceTimeout = timeoutSeconds;
        }

        /// <summary>
        /// Nothing listens on the port until StartServer is called with it, so calls to this
        /// address fail until then.
        /// </summary>
        static string FreeApi() => $"http://127.0.0.1:{TestPhone.FreePort()}/api/";

        static JsonNode[] LogEntries(WebApplication server) =>
            server.Services.GetRequiredService<CisStore>().Posts
                .Where(p => p.Route == "CIS_Sys/Log").SelectMany(p => p.Body.AsArray()).ToArray();

        [Fact]
        public void StartupPostsTheLogAndCheckConnectivitySaysOkThenNotConnected()
        {
            using var t = new TestPhone(true, "CrewID=11");
            // The startup log post carries the crew's ID, 11.
            Assert.Contains(LogEntries(t.Server), e => (string)e["EntryText"] == "Application Startup" && (int)e["ID"] == 11);

            t.LoginAsAdmin();
            t.Row("| System Maintenance |");
            t.Tap("Check connectivity");
            Assert.Contains("ALERT Verify Connectivity: " + ConCheck.MSG_NET_CHECK_OK, t.Screen);
            Assert.Contains("Using " + t.Api, t.Screen);
            t.Do("alert cancel");

            // With the stub stopped, the same check reports not connected.
            t.Server.StopAsync().GetAwaiter().GetResult();
            t.Tap("Check connectivity");
            Assert.Contains("ALERT Verify Connectivity: " + ConCheck.MSG_NOT_CONNECTED, t.Screen);
            Assert.Empty(t.Phone.Errors);
        }

        [Fact]
        public async Task RestServiceReadsTheModelAndPostsAJobReport()
        {
            int port = TestPhone.FreePort();
            var server = TestPhone.StartServer(port);
            try
            {
                UseApi($"http://127.0.0.1:{port}/api/");
                var members = await CrewAPI.RetrieveCrewmembersAsync(11);
                Assert.Equal(new[] { "Alan Brooks", "Maria Chen", "Tom Diaz" }, members.Select(m => m.Name));
                Assert.All(members, m => Assert.Equal("North Crew", m.CrewName));

                var answer = await JrAPI.SubmitJrAsync(new JrView { CrewID = 11, StopID = 9001 });
                Assert.True(answer.JrID > 0);
                Assert.Equal("Accepted", answer.Status);
                // The stub stores the report under the JrID it returned, keeping the StopID sent.
                Assert.Equal(9001, (int)server.Services.GetRequiredService<CisStore>().JobReports[answer.JrID]["StopID"]);

                var check = await ConCheck.DoFullConnectivityCheckAsync(11);
                Assert.True(check.result);
                Assert.Equal(ConCheck.MSG_NET_CHECK_OK, check.msg);
                Assert.True(await ConCheck.AreWeConnected());
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [Fact]
        public async Task WithTheServerDownCallsFailAndLogEntriesWaitForIt()
        {
            string api = FreeApi();
            UseApi(api);
            var check = await ConCheck.DoFullConnectivityCheckAsync(11);
            Assert.False(check.result);
            Assert.StartsWith(ConCheck.MSG_NOT_CONNECTED, check.msg);
            Assert.False(await ConCheck.AreWeConnected());
            // GetJsonREST answers _result false, which its caller turns into its own error.
            var ex = await Assert.ThrowsAnyAsync<Exception>(() => CrewAPI.RetrieveEligibleEmployeesAsync(11));
            Assert.StartsWith("Retrieve Crew Eligible Employees - ", ex.Message);
            // A direct post throws HttpRequestException rather than answering false.
            await Assert.ThrowsAsync<HttpRequestException>(() => RestService.PostByRouteREST("CIS_Sys/Log", new object[0]));

            // A failed log post keeps the entries and adds its error; the next post sends them all, once.
            string text = "Queued while down " + Guid.NewGuid();
            Logger.LogInfo(text);
            // The submit answers false while the server is down and keeps the entry queued.
            Assert.False(await Logger.SubmitLogEnties());
            // Starts the server on the port the queued posts were aimed at.
            var server = TestPhone.StartServer(new Uri(api).Port);
            try
            {
                Assert.True(await Logger.SubmitLogEnties());
                Assert.True(await Logger.SubmitLogEnties());
                var entries = LogEntries(server);
                // Single proves the second submit didn't resend the queued entry.
                Assert.Single(entries, e => (string)e["EntryText"] == text);
                Assert.Contains(entries, e => ((string)e["EntryText"]).StartsWith("Posting Log entries to API failed"));
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [Fact]
        public async Task ConCheckTellsABadAddressAndATimeout()
        {
            // A prefix that isn't an address gives the bad-address message, not not-connected.
            UseApi("not an address");
            var check = await ConCheck.DoFullConnectivityCheckAsync(11);
            Assert.False(check.result);
            Assert.Equal(ConCheck.MSG_BAD_SERVER_ADDRESS, check.msg);
            Assert.False(await ConCheck.AreWeConnected());

            // A listener that takes the connection but never answers.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                // With a 1-second timeout, the silent listener makes the check time out rather
                // than fail to connect.
                UseApi($"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/api/", 1);
                check = await ConCheck.DoFullConnectivityCheckAsync(11);
                Assert.False(check.result);
                Assert.Equal(ConCheck.MSG_NET_CHECK_TIMED_OUT, check.msg);
            }
            finally
            {
                silent.Stop();
            }
        }
    }
}
