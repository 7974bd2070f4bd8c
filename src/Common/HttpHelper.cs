/*
 * Plain HTTP helpers that read responses as UTF-8 text or buffer a whole download in memory.
 * MsgUpLoad builds query strings on top of GetResponse and reports only success or failure. Errors
 * are turned into return values and never thrown.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace Common
{
    /// <summary>
    /// HTTP 请求，UTF-8 文本
    /// </summary>
    public static class HttpHelper
    {
        /// <summary>
        /// Sends a GET, since passing null postData leaves the request method at its default.
        /// </summary>
        public static bool GetResponse(string url, ref string response, ref string error)
        {
            return GetResponse(url, null, ref response, ref error);
        }

        /// <summary>
        /// postData 不为空时以表单方式 POST
        /// </summary>
        public static bool GetResponse(string url, byte[] postData, ref string response, ref string error)
        {
            // On success only response is written; on failure only error is, so the other ref
            // argument keeps whatever the caller passed in.
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                if (postData != null)
                {
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = postData.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(postData, 0, postData.Length);
                    }
                }
                using (WebResponse webResponse = request.GetResponse())
                using (StreamReader reader = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8))
                {
                    // The body is decoded as UTF-8 whatever charset the server declares.
                    response = reader.ReadToEnd();
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Buffers the entire body in memory and returns it rewound to position 0 so the caller can
        /// read it from the start; the caller owns and disposes the stream. Returns null on any
        /// failure.
        /// </summary>
        public static MemoryStream Download(string url)
        {
            try
            {
                using (WebResponse webResponse = WebRequest.Create(url).GetResponse())
                using (Stream stream = webResponse.GetResponseStream())
                {
                    MemoryStream memory = new MemoryStream();
                    stream.CopyTo(memory);
                    memory.Position = 0;
                    return memory;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// 向商店上报消息
    /// </summary>
    public static class MsgUpLoad
    {
        public static bool DownLoadCallBack(string url, int status, string phoneUa, string imsi, string imei)
        {
            string response = "";
            string error = "";
            // The separator depends on whether the url already has a query: a url ending in
            // "?id=7" gets "&status=2&..." appended, any other url gets "?status=2&...". Only the
            // phone strings are URL-encoded, and the response text is discarded.
            return HttpHelper.GetResponse(string.Format("{0}{1}status={2}&phoneUa={3}&imsi={4}&imei={5}", url, url.Contains("?") ? "&" : "?",
                status, HttpUtility.UrlEncode(phoneUa), HttpUtility.UrlEncode(imsi), HttpUtility.UrlEncode(imei)), ref response, ref error);
        }

        public static bool UploadPhoneDetailOfAdaptedPhone(string userId, string vid, string pid, string manufacturer, string product, int status)
        {
            string response = "";
            string error = "";
            // Always uses "?", so the configured UrlUnknowCell is expected to carry no query of
            // its own.
            return HttpHelper.GetResponse(string.Format("{0}?userId={1}&VendorID={2}&ProductID={3}&Manufacturer={4}&Product={5}&status={6}",
                Config.GetObj.UrlUnknowCell, HttpUtility.UrlEncode(userId), HttpUtility.UrlEncode(vid), HttpUtility.UrlEncode(pid),
                HttpUtility.UrlEncode(manufacturer), HttpUtility.UrlEncode(product), status), ref response, ref error);
        }
    }
}
