// Stand-in helper for the outside web servers: an HttpListener on 127.0.0.1 that hands each request to Handle.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Servers
{
    public abstract class HttpServer
    {
        private HttpListener listener;

        public void Start(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Listen(listener);
        }

        public void Stop()
        {
            listener?.Close();
            listener = null;
        }

        private async void Listen(HttpListener l)
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await l.GetContextAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                _ = Task.Run(() => Serve(ctx));
            }
        }

        private void Serve(HttpListenerContext ctx)
        {
            try
            {
                Handle(ctx);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
                try
                {
                    Answer(ctx, 500, e.Message);
                }
                catch (Exception)
                {
                }
            }
        }

        // Answers ctx now or keeps it to answer later
        protected abstract void Handle(HttpListenerContext ctx);

        protected static void Answer(HttpListenerContext ctx, int status, string json)
        {
            Answer(ctx, status, "application/json", Encoding.UTF8.GetBytes(json));
        }

        protected static void Answer(HttpListenerContext ctx, int status, string type, byte[] body)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        protected static string ReadBody(HttpListenerContext ctx)
        {
            using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}
