// Stand-ins for the outside servers: data server, IoT notification endpoint, timetable API, weather icons.
// Usage: data [port=2020] | iot [port=8081] | timetable [port=8082] FILE | icons [port=8083]
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Servers
{
    public static class Program
    {
        static PosixSignalRegistration[] stopped;

        public static int Main(string[] args)
        {
            string kind = args.Length > 0 ? args[0] : "";
            int port = 0;
            string file = null;
            for (int i = 1; i < args.Length; i++)
            {
                int p;
                if (int.TryParse(args[i].Replace("port=", ""), out p))
                    port = p;
                else
                    file = args[i];
            }

            Action<string> typed = line => { };
            string banner;
            switch (kind)
            {
                case "data":
                    var data = new DataServer();
                    data.Start(port = port > 0 ? port : 2020);
                    typed = data.Send;
                    // Ctrl+C or a kill resets the connections, so that the clients see the server go
                    stopped = new[] { PosixSignal.SIGINT, PosixSignal.SIGTERM }.Select(sig => PosixSignalRegistration.Create(sig, c => data.Stop())).ToArray();
                    banner = "Data server at 127.0.0.1:" + port + ": each line typed goes to every client";
                    break;
                case "iot":
                    var iot = new IotServer();
                    iot.Start(port = port > 0 ? port : 8081);
                    typed = line =>
                    {
                        string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length == 2)
                            iot.Publish(parts[0], parts[1]);
                        else
                            Console.WriteLine("Type: ROOM COUNT");
                    };
                    banner = "IoT endpoint at http://127.0.0.1:" + port + "/cep/notifications: type \"ROOM COUNT\", e.g. 1037 12";
                    break;
                case "timetable" when file != null:
                    new TimetableServer(file).Start(port = port > 0 ? port : 8082);
                    banner = "Timetable API at http://127.0.0.1:" + port + "/api/ from " + file;
                    break;
                case "icons":
                    new IconServer().Start(port = port > 0 ? port : 8083);
                    banner = "Weather icons at http://127.0.0.1:" + port + "/img/w/NAME.png";
                    break;
                default:
                    Console.WriteLine("Usage: data [port=2020] | iot [port=8081] | timetable [port=8082] FILE | icons [port=8083]");
                    return 1;
            }
            Console.WriteLine(banner);

            string typedLine;
            while ((typedLine = Console.ReadLine()) != null)
                typed(typedLine);
            Thread.Sleep(Timeout.Infinite); // stdin closed: serve until killed
            return 0;
        }
    }
}
