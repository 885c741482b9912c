// Stand-in for the IoT platform's notification endpoint: Bayeux long polling at POST .../cep/notifications.
// Each reply is "[" + messages joined by "," + "]", written compactly as a JSON serializer writes it
// (no message holds an array of objects, so no "},{" inside one).
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.Json.Nodes;

namespace Servers
{
    public class IotServer : HttpServer
    {
        private readonly object gate = new object();
        private readonly List<HttpListenerContext> polls = new List<HttpListenerContext>(); // held connects
        private readonly List<JsonObject> connects = new List<JsonObject>(); // their replies
        private readonly Queue<string> queued = new Queue<string>(); // messages typed while no poll was held
        /// <summary>
        /// Every client shares one channel pattern, and each subscribe replaces it. A Bayeux server
        /// keeps subscriptions per client and sends a message only to clients subscribed to its
        /// channel.
        /// </summary>
        private string subscription = "/Liikumine/*";
        private int messageId;

        // What a typed "room count" line does: answers the held polls, or queues it for the next one
        public void Publish(string room, string count)
        {
            lock (gate)
            {
                string channel = subscription.TrimEnd('*') + room;
                var data = new JsonObject { ["room"] = room, ["count"] = count };
                string message = new JsonObject { ["id"] = (++messageId).ToString(), ["channel"] = channel, ["data"] = data }.ToJsonString();
                if (polls.Count == 0)
                {
                    queued.Enqueue(message);
                    return;
                }
                for (int i = 0; i < polls.Count; i++)
                    Reply(polls[i], message, connects[i].ToJsonString());
                polls.Clear();
                connects.Clear();
            }
        }

        protected override void Handle(HttpListenerContext ctx)
        {
            if (ctx.Request.HttpMethod != "POST" || !ctx.Request.Url.AbsolutePath.EndsWith("/cep/notifications"))
            {
                Answer(ctx, 404, "{}");
                return;
            }
            string auth = ctx.Request.Headers["Authorization"];
            // Any Basic header passes here, whatever its credentials. The platform checks them and
            // refuses wrong ones.
            if (auth == null || !auth.StartsWith("Basic "))
            {
                Console.WriteLine("401: no Basic authorization");
                Answer(ctx, 401, "");
                return;
            }
            JsonNode body = JsonNode.Parse(ReadBody(ctx));
            string channel = (string)body["channel"];
            // The clientId is echoed without being matched to an earlier handshake, whereas a
            // Bayeux server refuses an unknown client.
            string clientId = (string)body["clientId"];
            var reply = new JsonObject { ["id"] = (string)body["id"], ["channel"] = channel };
            Console.WriteLine(channel);
            switch (channel)
            {
                case "/meta/handshake":
                    reply["version"] = "1.0";
                    reply["minimumVersion"] = "1.0";
                    reply["supportedConnectionTypes"] = new JsonArray("long-polling");
                    reply["clientId"] = Guid.NewGuid().ToString("N");
                    reply["successful"] = true;
                    Reply(ctx, reply.ToJsonString());
                    break;
                case "/meta/subscribe":
                    lock (gate)
                        subscription = (string)body["subscription"] ?? subscription;
                    reply["clientId"] = clientId;
                    reply["subscription"] = subscription;
                    reply["successful"] = true;
                    Reply(ctx, reply.ToJsonString());
                    break;
                case "/meta/connect":
                    reply["clientId"] = clientId;
                    reply["successful"] = true;
                    lock (gate)
                    {
                        if (queued.Count > 0)
                        {
                            Reply(ctx, queued.Dequeue(), reply.ToJsonString());
                            return;
                        }
                        // The poll is held with no time limit. A Bayeux server answers a held
                        // connect with an empty reply once its timeout passes.
                        polls.Add(ctx); // held until Publish
                        connects.Add(reply);
                    }
                    break;
                default:
                    reply["successful"] = false;
                    Reply(ctx, reply.ToJsonString());
                    break;
            }
        }

        private static void Reply(HttpListenerContext ctx, params string[] messages)
        {
            try
            {
                Answer(ctx, 200, "[" + string.Join(",", messages) + "]");
            }
            catch (Exception e)
            {
                Console.WriteLine("Client gone: " + e.Message);
            }
        }
    }
}
