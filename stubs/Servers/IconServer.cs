// Stand-in for the weather icon host: a blank placeholder PNG for any GET of a .png path (/img/w/NAME.png).
using System;
using System.Net;

namespace Servers
{
    public class IconServer : HttpServer
    {
        // 50x50 fully transparent RGBA PNG, the size of a weather icon
        public static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAADIAAAAyCAYAAAAeP4ixAAAAIElEQVR42u3BAQEAAACCIP+vbkhAAQAAAAAAAAAAwKMBJ0IAAfymlf4AAAAASUVORK5CYII=");

        protected override void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            Console.WriteLine(ctx.Request.HttpMethod + " " + path);
            if (ctx.Request.HttpMethod == "GET" && path.EndsWith(".png"))
                Answer(ctx, 200, "image/png", Png);
            else
                Answer(ctx, 404, "{}");
        }
    }
}
