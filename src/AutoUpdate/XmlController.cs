/*
 * Loads an XML document from a file or a string and finds single nodes in it by element name.
 */
using System.Xml;

namespace AutoUpdate
{
    /// <summary>
    /// 读取升级 XML
    /// </summary>
    public class XmlController
    {
        private readonly XmlDocument m_Document = new XmlDocument();

        /// <summary>
        /// isFilePath 为 true 时 fileOrXml 是文件路径，否则是 XML 文本
        /// </summary>
        public bool Load(string fileOrXml, bool isFilePath)
        {
            // Only XML parse errors and I/O errors, which include a missing file, become false;
            // other exceptions reach the caller.
            try
            {
                if (isFilePath)
                {
                    m_Document.Load(fileOrXml);
                }
                else
                {
                    m_Document.LoadXml(fileOrXml);
                }
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
            catch (System.IO.IOException)
            {
                return false;
            }
        }

        public XmlNode FindNode(string name)
        {
            // Searches the whole document and returns the first match in document order, or null.
            return m_Document.SelectSingleNode("//" + name);
        }
    }
}
