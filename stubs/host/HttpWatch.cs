// Stand-in for the phone's platform: counts the HTTP requests in flight, so "idle" waits for the server's answers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace MELREVIO.Host
{
    /// <summary>Listens to HttpClient's diagnostic events (request sent, response or failure).</summary>
    sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static HttpWatch _instance;
        static int _inFlight;

        public static int InFlight => Volatile.Read(ref _inFlight);

        public static void Start()
        {
            if (Interlocked.CompareExchange(ref _instance, new HttpWatch(), null) == null)
                DiagnosticListener.AllListeners.Subscribe(_instance);
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this, name => name == "System.Net.Http.Request" || name == "System.Net.Http.Response");
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.Request")
                Interlocked.Increment(ref _inFlight);
            else if (e.Key == "System.Net.Http.Response")
                Interlocked.Decrement(ref _inFlight);
        }

        public void OnCompleted() { }

        public void OnError(Exception error) { }
    }
}
