// Stand-in for the store server: serves files from DIR over HTTP (with "Range: bytes=N-"),
// answers "1" to every other request and logs each request to DIR/requests.log.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

/// <summary>
/// Handles each request on a pool thread and appends it to the log under one lock. A GET whose path
/// leaves the data folder gets the plain "1", and a range start at or past the file's end gives 416
/// with an empty body.
/// </summary>
internal static class Program
{
    private static readonly object LogLock = new object();
    private static string dataDir = ".";

    private static void Main(string[] args)
    {
        string port = "8080";
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--port") port = args[++i];
            else if (args[i] == "--data") dataDir = args[++i];
        }
        dataDir = Path.GetFullPath(dataDir);
        Directory.CreateDirectory(dataDir);
        var listener = new HttpListener();
        listener.Prefixes.Add("http://localhost:" + port + "/");
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("listening on " + port);
        while (true)
        {
            HttpListenerContext ctx = listener.GetContext();
            ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
        }
    }

    private static void Handle(HttpListenerContext ctx)
    {
        HttpListenerRequest req = ctx.Request;
        HttpListenerResponse res = ctx.Response;
        try
        {
            string line = req.HttpMethod + " " + req.RawUrl;
            if (req.HttpMethod == "POST")
            {
                line += " " + new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
            }
            lock (LogLock)
            {
                File.AppendAllText(Path.Combine(dataDir, "requests.log"), line + Environment.NewLine);
            }

            string file = Path.GetFullPath(Path.Combine(dataDir, Uri.UnescapeDataString(req.Url.AbsolutePath).TrimStart('/')));
            byte[] body = Encoding.UTF8.GetBytes("1");
            int start = 0;
            res.ContentType = "text/plain; charset=utf-8";
            if (req.HttpMethod == "GET" && file.StartsWith(dataDir + "/") && File.Exists(file))
            {
                body = File.ReadAllBytes(file);
                res.ContentType = "application/octet-stream";
                string range = req.Headers["Range"] ?? "";
                if (range.StartsWith("bytes=") && range.EndsWith("-") && int.TryParse(range.Substring(6, range.Length - 7), out start))
                {
                    res.StatusCode = start < body.Length ? 206 : 416;
                    res.AddHeader("Content-Range", "bytes " + (start < body.Length ? start + "-" + (body.Length - 1) : "*") + "/" + body.Length);
                    start = Math.Min(start, body.Length);
                }
            }
            res.ContentLength64 = body.Length - start;
            res.OutputStream.Write(body, start, body.Length - start);
            res.Close();
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("request failed: " + ex.Message);
            try
            {
                res.Abort();
            }
            catch (Exception)
            {
            }
        }
    }
}
