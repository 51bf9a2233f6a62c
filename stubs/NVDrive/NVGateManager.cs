// Replacement for the analyzer maker's NVDrive library (served by no registry), with only the
// members that the add-in calls. It talks to the analyzer over TCP: each request is one line of
// tab-separated fields, the command first; each reply is one line, "OK" and the answer's fields,
// or "ERR" and a message.
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace NVDrive
{
    public class NVGateManager
    {
        TcpClient client;
        StreamReader reader;
        StreamWriter writer;

        public bool Connect(string host, int port)
        {
            try
            {
                client = new TcpClient(host, port);
            }
            catch (SocketException)
            {
                return false;
            }
            reader = new StreamReader(client.GetStream(), new UTF8Encoding(false));
            writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            return true;
        }

        // The project names, comma-separated; an empty string when the call fails.
        public bool GetPrjList(out string prjList)
        {
            string[] reply = Request("GetPrjList");
            prjList = reply == null ? "" : reply[0];
            return reply != null;
        }

        // The project's measurement names, comma-separated; an empty string when the call fails.
        public bool GetMesList(string project, out string mesList)
        {
            string[] reply = Request("GetMesList", project);
            mesList = reply == null ? "" : reply[0];
            return reply != null;
        }

        public NvResultFormat[] GetSaveList(string measurement, string project)
        {
            string[] reply = Request("GetSaveList", project, measurement);
            if (reply == null)
            {
                return null;
            }
            NvResultFormat[] list = new NvResultFormat[reply.Length / 6];
            for (int i = 0; i < list.Length; i++)
            {
                list[i] = new NvResultFormat
                {
                    ModuleID = int.Parse(reply[6 * i]),
                    ProcessId = int.Parse(reply[6 * i + 1]),
                    ChannelNumber = int.Parse(reply[6 * i + 2]),
                    ReferenceNumber = int.Parse(reply[6 * i + 3]),
                    InputName = reply[6 * i + 4],
                    ReferenceName = reply[6 * i + 5]
                };
            }
            return list;
        }

        public string GetSavedResultCap(string project, string measurement, int module, int process, int channel, int reference)
        {
            string[] reply = Request("GetSavedResultCap", project, measurement, module, process, channel, reference);
            return reply == null ? null : reply[0];
        }

        // A reply of X unit, start, stop, Y unit and point count, then the values: two a point
        // (re, im) for a complex result, one a point otherwise.
        public NvResult GetSavedResult(string project, string measurement, int module, int process, int channel, int reference)
        {
            string[] reply = Request("GetSavedResult", project, measurement, module, process, channel, reference);
            if (reply == null)
            {
                return null;
            }
            NvResult result = new NvResult();
            result.XREG.UnitName = reply[0];
            result.XREG.Start = float.Parse(reply[1], CultureInfo.InvariantCulture);
            result.XREG.Stop = float.Parse(reply[2], CultureInfo.InvariantCulture);
            result.HEAD.UnitName = reply[3];
            result.HEAD.Size = int.Parse(reply[4]);
            float[] data = reply.Skip(5).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            if (data.Length == 2 * result.HEAD.Size)
            {
                result.CVEC.Data = data;
            }
            else
            {
                result.RVEC.Data = data;
            }
            return result;
        }

        string[] Request(params object[] fields)
        {
            writer.WriteLine(string.Join("\t", fields));
            string line = reader.ReadLine();
            if (line == null)
            {
                throw new IOException("The analyzer closed the connection.");
            }
            string[] reply = line.Split('\t');
            return reply[0] == "OK" ? reply.Skip(1).ToArray() : null;
        }
    }

    public class NvResultFormat
    {
        public int ModuleID { get; set; }
        public int ProcessId { get; set; }
        public int ChannelNumber { get; set; }
        public int ReferenceNumber { get; set; }
        public string InputName { get; set; }
        public string ReferenceName { get; set; }
    }

    public class NvResult
    {
        public XRegion XREG { get; } = new XRegion();
        public Header HEAD { get; } = new Header();
        public Vector CVEC { get; } = new Vector();
        public Vector RVEC { get; } = new Vector();

        public class XRegion
        {
            public string UnitName { get; set; }
            public float Start { get; set; }
            public float Stop { get; set; }
        }

        public class Header
        {
            public string UnitName { get; set; }
            public int Size { get; set; }
        }

        public class Vector
        {
            public float[] Data { get; set; }
        }
    }
}
