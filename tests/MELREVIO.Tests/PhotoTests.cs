using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using CisStub;
using MELREVIO.Models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MELREVIO.Tests
{
    public class PhotoTests
    {
        /// <summary>
        /// What http_proxy=PROXY no_proxy=127.0.0.1 gives the app, for one test. HttpClient reads
        /// those variables once per process, into HttpClient.DefaultProxy, so setting them here
        /// would come too late: the test sets the default proxy they become and puts it back after.
        /// </summary>
        sealed class HttpProxy : IDisposable
        {
            readonly IWebProxy _saved = HttpClient.DefaultProxy;

            public HttpProxy(string proxy)
            {
                HttpClient.DefaultProxy = new WebProxy(proxy) { BypassProxyOnLocal = true };
            }

            public void Dispose() => HttpClient.DefaultProxy = _saved;
        }

        /// <summary>Logged in with crew 11, the Photo page opened from the stop menu of its first stop.</summary>
        static TestPhone OnPhotoPage()
        {
            var t = TestPhone.OnRoute();
            t.Row("Maple Court");
            t.Tap("Photo");
            return t;
        }

        static string Origin(string api) => new Uri(api).GetLeftPart(UriPartial.Authority);

        [Fact]
        public void ATakenPhotoIsUploadedWithTheStopsSubjectAndTheNotes()
        {
            using var t = OnPhotoPage();
            using var proxy = new HttpProxy(Origin(t.Api));
            Assert.Equal("SelectPhotoPage", t.PageName);
            Assert.Contains("entry \"Maple Court HOA\"", t.Screen);

            t.Tap("<F030>");
            string photo = Directory.GetFiles(t.DataDir, "*.png").Single();
            Assert.Contains(photo, t.Screen);
            t.Type("editor", "Broken hinge on the north gate");
            Assert.Contains("The photo was uploaded", t.Tap("<F0EE>"));

            var file = t.Store.Files.Single();
            Assert.Equal(File.ReadAllBytes(photo), file.Content);
            Assert.Equal("Maple Court HOA", (string)file.Fields["Subject"]);
            Assert.Equal("Broken hinge on the north gate", (string)file.Fields["Notes"]);
            Assert.Empty(t.Phone.Errors);
        }

        [Fact]
        public void UploadWithoutAPhotoSaysToTakeOneFirstAndACancelledLibraryKeepsThePhoto()
        {
            using var t = OnPhotoPage();
            using var proxy = new HttpProxy(Origin(t.Api));
            Assert.Contains("Take or select a photo first", t.Tap("<F0EE>"));
            Assert.Empty(t.Store.Files);

            t.Tap("<F030>");
            string photo = Directory.GetFiles(t.DataDir, "*.png").Single();
            t.Tap("<F03A>");
            string screen = t.Do("alert cancel");
            Assert.Contains(photo, screen);
            Assert.DoesNotContain("Take or select a photo first", screen);
        }

        [Fact]
        public async Task AnUploadTheFilesHostRefusesIsReportedAsAProblem()
        {
            using var t = OnPhotoPage();
            // A files host that keeps its files under another path answers 404.
            int port = TestPhone.FreePort();
            await using var other = CisServer.Build(new[] { "--urls", $"http://127.0.0.1:{port}", "--FilesUri", "http://www.filehost.example/other/" });
            await other.StartAsync();
            using var proxy = new HttpProxy($"http://127.0.0.1:{port}");
            t.Tap("<F030>");
            string screen = t.Tap("<F0EE>");
            Assert.Contains("ALERT Probems were encountered", screen);
            Assert.Contains("404", screen);
        }
    }
}
