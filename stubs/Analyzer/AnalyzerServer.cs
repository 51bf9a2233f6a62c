// Stand-in for the noise-and-vibration analyzer, a host program that is not rebuilt: it answers the
// NVDrive replacement's requests on 127.0.0.1 from a folder of saved results,
// folder/project/measurement/one text file a result. A file holds, a line each: caption, module,
// process, channel, reference, input name, reference name, X unit, start, stop, Y unit, then one
// line a point, its value, or its re and im for a complex result.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Analyzer
{
    public class AnalyzerServer
    {
        readonly string folder;
        readonly TcpListener listener;

        public AnalyzerServer(string folder, int port)
        {
            this.folder = folder;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        static void Main(string[] args)
        {
            int port = args.Length > 1 ? int.Parse(args[1]) : 3000;
            new AnalyzerServer(args[0], port).Start();
            Console.WriteLine("Serving " + args[0] + " on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (StreamReader reader = new StreamReader(client.GetStream(), new UTF8Encoding(false)))
            using (StreamWriter writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" })
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    try
                    {
                        string[] answer = Answer(line.Split('\t'));
                        writer.WriteLine(answer == null ? "ERR\tNo such request or result" : "OK\t" + string.Join("\t", answer));
                    }
                    catch (IOException e)
                    {
                        writer.WriteLine("ERR\t" + e.Message);
                    }
                }
            }
        }

        string[] Answer(string[] request)
        {
            switch (request[0])
            {
                case "GetPrjList":
                    return new[] { string.Join(",", Folders(folder)) };
                case "GetMesList":
                    return new[] { string.Join(",", Folders(Path.Combine(folder, request[1]))) };
                case "GetSaveList":
                    return Results(request[1], request[2]).SelectMany(r => r.Skip(1).Take(6)).ToArray();
                case "GetSavedResultCap":
                    string[] captioned = Find(request);
                    return captioned == null ? null : new[] { captioned[0] };
                case "GetSavedResult":
                    string[] result = Find(request);
                    if (result == null)
                    {
                        return null;
                    }
                    string[] points = result.Skip(11).Where(p => p.Length > 0).ToArray();
                    return result.Skip(7).Take(4).Concat(new[] { points.Length.ToString() })
                        .Concat(points.SelectMany(p => p.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))).ToArray();
                default:
                    return null;
            }
        }

        static string[] Folders(string path)
        {
            return Directory.GetDirectories(path).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        string[][] Results(string project, string measurement)
        {
            return Directory.GetFiles(Path.Combine(folder, project, measurement)).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => File.ReadAllLines(f).Select(l => l.Trim()).ToArray()).ToArray();
        }

        // The result of project, measurement, module, process, channel and reference in
        // request[1] to request[6].
        string[] Find(string[] request)
        {
            return Results(request[1], request[2]).FirstOrDefault(r => r.Skip(1).Take(4).SequenceEqual(request.Skip(3).Take(4)));
        }
    }
}
