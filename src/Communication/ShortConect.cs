/*
 * Talks to an agent on the phone over a loopback TCP port. That port must already be forwarded to
 * the device, for example by BLLAdb.OpenPipe. Each call opens a new connection, writes one
 * newline-terminated command and deserialises the single JSON line sent back.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Entity;
using Newtonsoft.Json;

namespace Communication
{
    /// <summary>
    /// 与手机端代理的短连接：经 adb 转发的本机端口，一行请求，一行 JSON 应答
    /// </summary>
    public class ShortConect
    {
        private const string Host = "127.0.0.1";
        private const int Port = 10328;

        /// <summary>
        /// Returns null on socket or stream failures and when the peer closes before sending a
        /// line. JSON parse errors are not caught here and reach the caller.
        /// </summary>
        private T Request<T>(string request) where T : class
        {
            try
            {
                using (TcpClient client = new TcpClient(Host, Port))
                using (NetworkStream stream = client.GetStream())
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    byte[] data = Encoding.UTF8.GetBytes(request + "\n");
                    stream.Write(data, 0, data.Length);
                    return JsonConvert.DeserializeObject<T>(reader.ReadLine() ?? "");
                }
            }
            catch (IOException)
            {
                return null;
            }
            catch (SocketException)
            {
                return null;
            }
        }

        /// <summary>
        /// 手机应用列表，type 0：SD卡，1：手机内存
        /// </summary>
        public List<appinfoNamedata> GetAppListInfo(int type)
        {
            // The command text is "GetAppListInfo 0" for the SD card or "GetAppListInfo 1" for
            // phone memory.
            return Request<List<appinfoNamedata>>("GetAppListInfo " + type);
        }

        public PhoneInfo GetPhoneDetailInfo()
        {
            return Request<PhoneInfo>("GetPhoneDetailInfo");
        }
    }
}
