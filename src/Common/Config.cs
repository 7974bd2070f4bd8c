/*
 * Loads the client settings once from Config\Config.xml under the start-up folder and shares that
 * single instance through GetObj. Each child element of the root whose name equals a property name
 * sets that property to its trimmed text; other elements are ignored.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace Common
{
    /// <summary>
    /// 客户端配置，启动目录下 Config\Config.xml，每个属性一个元素
    /// </summary>
    public class Config
    {
        private static Config m_Config;
        private static readonly object m_Lock = new object();

        public static Config GetObj
        {
            get
            {
                // The lock makes concurrent first calls load the file only once. If loading
                // throws, m_Config stays null and the next call tries again.
                lock (m_Lock)
                {
                    if (m_Config == null)
                    {
                        m_Config = Load(string.Format("{0}\\Config\\Config.xml", Application.StartupPath));
                    }
                    return m_Config;
                }
            }
        }

        private static Config Load(string path)
        {
            Config config = new Config();
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                // GetProperty matches the element name case-sensitively, so <appLib> sets nothing.
                // Comments and other non-element nodes are skipped.
                PropertyInfo property = typeof(Config).GetProperty(node.Name);
                if (property != null && node.NodeType == XmlNodeType.Element)
                {
                    property.SetValue(config, node.InnerText.Trim(), null);
                }
            }
            // A relative AppLib such as Apps becomes <start-up folder>\Apps; an absolute one is
            // kept.
            if (!Path.IsPathRooted(config.AppLib))
            {
                config.AppLib = string.Format("{0}\\{1}", Application.StartupPath, config.AppLib);
            }
            return config;
        }

        // 商店回调地址中的参数名
        public string AppId { get; set; }
        public string AppName { get; set; }
        public string PackageName { get; set; }
        public string VersionCode { get; set; }
        public string VersionName { get; set; }
        // 本地目录
        public string AppLib { get; set; }
        public string DownLoadNote { get; set; }
        public string SkinSavePath { get; set; }
        public string DriverSavePath { get; set; }
        // 商店服务器地址
        public string AutoRefreshApp { get; set; }
        public string UpAppUrl { get; set; }
        public string AppBlackListUrl { get; set; }
        public string AppBlackUPListUrl { get; set; }
        public string PhoneScanUrl { get; set; }
        public string PhoneScanAppUrl { get; set; }
        public string PhoneScanAppInfoUrl { get; set; }
        public string PhoneScanStepAppUrl { get; set; }
        public string UrlUnknowCell { get; set; }
        public string DriverUpdateUrl { get; set; }
        public string DataBase { get; set; }
        /// <summary>
        /// Used when the file has no UsbDevicePath element. The value can also be set on the shared
        /// instance after loading, as Program does before reading devices.
        /// </summary>
        public string UsbDevicePath { get; set; } = "/sys/bus/usb/devices";
        public string Edition { get; set; }
        public string OpenAppInfo { get; set; }
    }
}
