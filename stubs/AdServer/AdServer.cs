// Stand-in for the ad server that MMAdView calls (getAd.php5), which can't be had here.
// HTTP's proxy setting sends MMAdView's requests to it. For getAd.php5 it answers an XML body
// with a clickUrl and a url when its ads folder holds a banner named after the request's sdkapid
// (sdkapid.png), else an empty body; the url serves that banner. It prints each request.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace WP7XNASDK.Stubs
{
    public class AdServer
    {
        /// <summary>
        /// Every request answered, in order of arrival.
        /// </summary>
        public readonly ConcurrentQueue<Uri> Requests = new ConcurrentQueue<Uri>();

        private HttpListener listener = new HttpListener();
        private string adsFolder;

        /// <summary>
        /// Listens on the port for any host name, since proxied requests name the ad server.
        /// </summary>
        public AdServer(int port, string adsFolder)
        {
            this.adsFolder = adsFolder;
            this.listener.Prefixes.Add("http://*:" + port + "/");
            this.listener.Start();
            this.listener.BeginGetContext(this.Answer, null);
        }

        private void Answer(IAsyncResult result)
        {
            HttpListenerContext context = this.listener.EndGetContext(result);
            this.listener.BeginGetContext(this.Answer, null);
            Uri url = context.Request.Url;
            byte[] body = new byte[0];
            if (url.AbsolutePath == "/getAd.php5")
            {
                string apid = context.Request.QueryString["sdkapid"] ?? "";
                if (File.Exists(this.BannerFile(apid + ".png")))
                {
                    string host = "http://" + context.Request.UserHostName;
                    body = Encoding.UTF8.GetBytes("<ad><clickUrl>" + host + "/click?apid=" + Uri.EscapeDataString(apid) +
                        "</clickUrl><url>" + host + "/ads/" + Uri.EscapeDataString(apid) + ".png</url></ad>");
                    context.Response.ContentType = "text/xml";
                }
            }
            else if (url.AbsolutePath.StartsWith("/ads/") && File.Exists(this.BannerFile(url.AbsolutePath)))
            {
                body = File.ReadAllBytes(this.BannerFile(url.AbsolutePath));
                context.Response.ContentType = "image/png";
            }
            Console.WriteLine("AdServer: " + context.Request.RawUrl + " -> " + body.Length + " bytes");
            this.Requests.Enqueue(url);
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private string BannerFile(string name)
        {
            return Path.Combine(this.adsFolder, Path.GetFileName(Uri.UnescapeDataString(name)));
        }

        /// <summary>
        /// Serves the ads folder beside the program on the given port (default 8088) until it is stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8088;
            new AdServer(port, Path.Combine(AppContext.BaseDirectory, "ads"));
            Console.WriteLine("AdServer: listening on port " + port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
