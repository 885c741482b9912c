// Stand-in for the timetable API: academic year, paged timetables and course registrations from a data file.
// Data file (JSON):
//   {"year": "2026/2027",
//    "timetables": [ timetable objects as the client reads them (uuid, info, course_events...) ],
//    "registrations": { "<course_version_uuid>": [ {"uuid", "title", "max_size", "current_size"} ] }}
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Servers
{
    public class TimetableServer : HttpServer
    {
        // Keeps "+" and non-ASCII letters as they are
        private static readonly JsonSerializerOptions plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private readonly string year;
        private readonly JsonArray timetables;
        private readonly JsonObject registrations;

        public TimetableServer(string file)
        {
            JsonNode data = JsonNode.Parse(File.ReadAllText(file));
            year = (string)data["year"];
            timetables = data["timetables"]?.AsArray() ?? new JsonArray();
            registrations = data["registrations"]?.AsObject() ?? new JsonObject();
        }

        protected override void Handle(HttpListenerContext ctx)
        {
            string method = ctx.Request.HttpMethod;
            string path = ctx.Request.Url.AbsolutePath;
            Console.WriteLine(method + " " + path);
            const string courses = "/api/registrations/courses/";
            if (method == "GET" && path == "/api/academic/year")
            {
                Answer(ctx, 200, new JsonObject { ["academic_year"] = new JsonObject { ["code"] = year } }.ToJsonString());
            }
            else if (method == "POST" && path == "/api/timetable")
            {
                // Body: {filter:{academic_year,semester,timetable_type}, start (1-based), take}; another year gets []
                JsonNode body = JsonNode.Parse(ReadBody(ctx));
                int start = (int?)body["start"] ?? 1;
                int take = (int?)body["take"] ?? 100;
                bool sameYear = (string)body["filter"]?["academic_year"] == year;
                var page = sameYear ? timetables.Skip(Math.Max(start, 1) - 1).Take(take) : Enumerable.Empty<JsonNode>();
                Answer(ctx, 200, "[" + string.Join(",", page.Select(t => t.ToJsonString(plain))) + "]");
            }
            else if (method == "GET" && path.StartsWith(courses))
            {
                JsonNode groups = registrations[Uri.UnescapeDataString(path.Substring(courses.Length))];
                Answer(ctx, 200, "{\"groups\":" + (groups?.ToJsonString(plain) ?? "[]") + "}");
            }
            else
            {
                Answer(ctx, 404, "{}");
            }
        }
    }
}
