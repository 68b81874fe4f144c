/*
 * Occupies a port freed by the server so the app gets an HTML page where it expects JSON. A
 * background loop answers requests one at a time until Dispose closes the listener; the exception
 * this raises in the pending wait ends the loop quietly.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace SIMRegister.Tests
{
    /// <summary>Answers every request on the port with 200 and an HTML page, as a proxy's error page does.</summary>
    public sealed class ErrorPage : IDisposable
    {
        readonly HttpListener listener = new HttpListener();

        public ErrorPage(int port)
        {
            // Listens only on loopback, so the Server on this port must be stopped first.
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(async () =>
            {
                var page = Encoding.UTF8.GetBytes("<html><body>Service temporarily unavailable</body></html>");
                try
                {
                    while (true)
                    {
                        var context = await listener.GetContextAsync();
                        context.Response.ContentType = "text/html";
                        context.Response.OutputStream.Write(page);
                        context.Response.Close();
                    }
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException) { }
            });
        }

        public void Dispose() => listener.Close();
    }
}
