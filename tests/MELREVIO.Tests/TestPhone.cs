using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using MELREVIO.Host;
using MELREVIO.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MELREVIO.Tests
{
    /// <summary>
    /// Starts the app on the phone stand-in in a fresh data folder, optionally with the server
    /// stand-in on a free loopback port, and drives it the way a user does.
    /// </summary>
    public sealed class TestPhone : IDisposable
    {
        public string DataDir { get; }
        public Phone Phone { get; private set; }
        public WebApplication Server { get; private set; }
        public string Api { get; private set; }

        /// <summary>API routes the server answers with the given body instead, such as "null".</summary>
        public Dictionary<string, string> Answers { get; } = new Dictionary<string, string>();

        public TestPhone(bool withServer, params string[] settings)
        {
            DataDir = Path.Combine(Path.GetTempPath(), "melrevio-tests", Guid.NewGuid().ToString("N"));
            int port = FreePort();
            Api = $"http://127.0.0.1:{port}/api/";
            if (withServer)
                Server = StartServer(port, Answers);
            NewProcess();
            Phone = Phone.Start(DataDir, new[] { "API=" + Api }.Concat(settings).ToArray());
            // A wider quiet window than the default, so a busy test machine does not take a pause
            // between two awaited steps for the end of a command.
            Phone.Quiet = TimeSpan.FromMilliseconds(300);
        }

        /// <summary>
        /// Every phone starts in this one test process, where the app's static route list and
        /// crew outlive it; a phone's new process starts with them empty.
        /// </summary>
        static void NewProcess()
        {
            GlobalRSL.Instance.RouteStopList.Clear();
            ActiveCrew.Members = new List<Crewmember>();
            ActiveCrew.AssignedEquipment = new List<Equipment>();
            ActiveCrew.Crewname = "";
            ActiveCrew.CrewID = 0;
            Cyrotor.Services.Logger._logEntries.Clear();
            Cyrotor.Services.Logger._logContextList.Clear();
            Cyrotor.Services.Logger._context = "";
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static WebApplication StartServer(int port, Dictionary<string, string> answers = null)
        {
            var app = CisStub.CisServer.Build(new[] { "--urls", $"http://127.0.0.1:{port}" });
            if (answers != null)
                app.Use(async (context, next) =>
                {
                    if (answers.TryGetValue(context.Request.Path.Value.Replace("/api/", ""), out var body))
                        await context.Response.WriteAsync(body);
                    else
                        await next();
                });
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        /// <summary>Leaves the app (it goes to sleep), stops the phone and starts it again on the same data folder.</summary>
        public void Restart(params string[] settings)
        {
            Phone.Sleep();
            Phone.Dispose();
            NewProcess();
            Phone = Phone.Start(DataDir, settings);
            Phone.Quiet = TimeSpan.FromMilliseconds(300);
        }

        public string Screen => string.Join("\n", Phone.Screen());

        public string Do(string command) => Phone.Do(command);

        /// <summary>Taps the first element whose line holds text.</summary>
        public string Tap(string text) => Do("tap " + Number(text));

        /// <summary>Types into the first entry whose line holds text (its placeholder or its value).</summary>
        public string Type(string text, string value) => Do("type " + Number(text) + " " + value);

        /// <summary>Taps the row of the first list whose row holds text.</summary>
        public string Row(string text)
        {
            var lines = Phone.Screen();
            int list = 0;
            foreach (var line in lines)
            {
                var trimmed = line.TrimStart();
                var head = trimmed.Split(' ')[0];
                if (int.TryParse(head, out int n) && trimmed.Substring(head.Length).TrimStart().StartsWith("list ("))
                    list = n;
                else if (list > 0 && head.EndsWith(":") && int.TryParse(head.TrimEnd(':'), out int row) && line.Contains(text))
                    return Do($"row {list} {row}");
            }
            throw new Xunit.Sdk.XunitException($"No list row holds '{text}':\n" + string.Join("\n", lines));
        }

        public int Number(string text)
        {
            Phone.Screen();
            int n = Phone.Find(text);
            if (n == 0)
                throw new Xunit.Sdk.XunitException($"Nothing on the screen holds '{text}':\n" + Screen);
            return n;
        }

        public string PageName => Phone.TopPage.GetType().Name;

        /// <summary>The app's database in the phone's data folder.</summary>
        public SQLite.SQLiteConnection Db() => new SQLite.SQLiteConnection(Path.Combine(DataDir, "MELREVIO.db3"));

        /// <summary>What the server stand-in holds, posts included.</summary>
        public CisStub.CisStore Store => Server.Services.GetRequiredService<CisStub.CisStore>();

        /// <summary>Logged in as admin with crew 11 on the Route page, its scheduled stops fetched.</summary>
        public static TestPhone OnRoute(params string[] settings)
        {
            var t = new TestPhone(true, new[] { "CrewID=11", "EarliestStartTime=00:00" }.Concat(settings).ToArray());
            t.LoginAsAdmin();
            t.Row("| Route |");
            return t;
        }

        /// <summary>Logs in with the admin PIN, which has every right.</summary>
        public void LoginAsAdmin()
        {
            Type("entry", "1234567GR8");
            Tap("Continue");
        }

        public void Dispose()
        {
            Phone?.Dispose();
            if (Server != null)
                Server.StopAsync().GetAwaiter().GetResult();
            try { Directory.Delete(DataDir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
