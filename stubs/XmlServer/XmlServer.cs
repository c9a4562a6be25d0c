// Stand-in for the ASM970 XML settings server (port 9090 on the controller server), which
// XMLServerInfo reads over HTTP. It serves the XML files of a folder, so a request for
// /1/structure4.xml returns <folder>/1/structure4.xml; a missing file answers 404. It grants no
// licence: every flag of a License element is served "0", whatever the file says.
// Start: mono XmlServer.exe <folder> <port>   (sample folder: stubs/XmlServer/sample)
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace ASM970.Stubs.XmlServer
{
    /// <summary>
    /// XML設定サーバの代替（127.0.0.1 でフォルダ内のXMLファイルを返す）
    /// </summary>
    public static class XmlServer
    {
        /// <summary>
        /// 起動: XmlServer.exe &lt;folder&gt; &lt;port&gt;（終了するまで応答する）
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: XmlServer.exe <folder> <port>");
                return 1;
            }
            string root = Path.GetFullPath(args[0]);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[1]).ToString() + "/");
            listener.Start();
            Console.WriteLine("XmlServer: serving " + root + " on port " + args[1]);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                string file = Path.Combine(root, Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath).TrimStart('/'));
                HttpListenerResponse res = ctx.Response;
                if (File.Exists(file))
                {
                    XDocument doc = XDocument.Load(file, LoadOptions.PreserveWhitespace);
                    foreach (XAttribute flag in doc.Descendants("License").Attributes())
                    {
                        flag.Value = "0";
                    }
                    MemoryStream output = new MemoryStream();
                    using (XmlWriter writer = XmlWriter.Create(output, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                    {
                        doc.Save(writer);
                    }
                    byte[] body = output.ToArray();
                    res.ContentType = "text/xml; charset=utf-8";
                    res.ContentLength64 = body.Length;
                    res.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    res.StatusCode = 404;
                }
                res.Close();
            }
        }
    }
}
