// Stand-in transport for both PC-POS stand-ins (SSP1126.PcPos and PosInterface): one request line out
// to the terminal, one answer line back.
using System.IO;
using System.Net.Sockets;

namespace PcPosStubs
{
    static class Terminal
    {
        public const int Port = 8888;

        public static string Exchange(string ip, string com, string request)
        {
            // Mono's SerialPort cannot open a pseudo-terminal ("Inappropriate ioctl for device"),
            // so a serial port is opened as a device file.
            Stream stream = com != null ? new FileStream(com, FileMode.Open) : (Stream)new TcpClient(ip, Port).GetStream();
            using (StreamReader reader = new StreamReader(stream))
            {
                StreamWriter writer = new StreamWriter(stream);
                writer.WriteLine(request);
                writer.Flush();
                return reader.ReadLine();
            }
        }
    }
}
