/*
 * Runs an HttpListener on the fixed localhost prefix and answers every request with 404.
 * StartListening opens the listener and starts a background loop that takes requests one at a
 * time. StopListening closes the listener, which makes the pending GetContextAsync throw and so
 * ends that loop.
 */
namespace DSARestService
{
    using System;
    using System.Net;
    using System.Threading.Tasks;
    using Intel.DSA.CommonCore.Controllers.Computer;

    /// <summary>
    /// The REST listener of the web UI on localhost. No REST route is defined in this code base:
    /// every request is answered 404.
    /// </summary>
    public class RestHttpListener
    {
        public const string Prefix = "http://localhost:28389/";

        private HttpListener _listener;

        public bool StartListening()
        {
            try
            {
                _listener = new HttpListener();
                _listener.Prefixes.Add(Prefix);
                _listener.Start();
                // The loop runs on the thread pool, so this returns as soon as Start succeeds.
                // Only a failure to create or start the listener returns false.
                Task.Run(ServeAsync);
                return true;
            }
            catch (Exception e)
            {
                Global.Logging?.TraceError("REST listener failed to start", e, GetType(), nameof(StartListening));
                return false;
            }
        }

        public void StopListening()
        {
            _listener?.Close();
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // Closing the listener faults the pending wait, and returning here is how
                    // StopListening ends the loop.
                    return;
                }

                context.Response.StatusCode = (int)HttpStatusCode.NotFound;
                context.Response.Close();
            }
        }
    }
}
