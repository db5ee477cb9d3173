// Stand-in for the web shop: serves pending orders from files and keeps what the link sends.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Selletec.ErpLink.Mamut.StandIns
{
    /// <summary>
    /// The web shop over HTTP. Per program name a folder: pending orders in orders/*.xml,
    /// imported orders in imported/ and imported.txt, customer numbers in customers.txt,
    /// uploads in uploads/{handler}/.
    /// </summary>
    public class WebShop
    {
        readonly HttpListener _listener = new HttpListener();
        readonly string _basePath;
        readonly string _folder;

        /// <param name="prefix">The loopback prefix to listen on, ending in '/'.</param>
        /// <param name="folder">The shop's data folder.</param>
        public WebShop(string prefix, string folder)
        {
            _listener.Prefixes.Add(prefix);
            _basePath = new Uri(prefix).AbsolutePath;
            _folder = folder;
        }

        /// <summary>
        /// Starts serving in the background.
        /// </summary>
        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stops serving.
        /// </summary>
        public void Stop()
        {
            _listener.Stop();
        }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }

                HttpListenerResponse response = context.Response;
                try
                {
                    byte[] body = Encoding.UTF8.GetBytes(Handle(context.Request) ?? "");
                    response.OutputStream.Write(body, 0, body.Length);
                }
                catch (FileNotFoundException)
                {
                    response.StatusCode = 404;
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    response.StatusCode = 500;
                }
                finally
                {
                    // Close, not Dispose: Dispose aborts the connection that the client keeps alive.
                    response.Close();
                }
            }
        }

        string Handle(HttpListenerRequest request)
        {
            string folder = Path.Combine(_folder, request.QueryString["program"]);
            string[] path = request.Url.AbsolutePath.Substring(_basePath.Length).Split('/').Select(Uri.UnescapeDataString).ToArray();
            var content = new MemoryStream();
            request.InputStream.CopyTo(content);
            string body = Encoding.UTF8.GetString(content.ToArray());

            if (request.HttpMethod == "GET" && path.Length == 1 && path[0] == "orders")
            {
                string orders = Path.Combine(folder, "orders");
                Directory.CreateDirectory(orders);
                return new XElement("orders", Directory.GetFiles(orders, "*.xml").OrderBy(file => file).Select(file => XElement.Load(file))).ToString();
            }
            if (request.HttpMethod == "POST" && path.Length == 2 && path[0] == "orders")
            {
                Directory.CreateDirectory(Path.Combine(folder, "imported"));
                File.Move(Path.Combine(folder, "orders", path[1] + ".xml"), Path.Combine(folder, "imported", path[1] + ".xml"));
                File.AppendAllText(Path.Combine(folder, "imported.txt"), path[1] + " " + body + "\n");
                return null;
            }
            if (request.HttpMethod == "POST" && path.Length == 2 && path[0] == "customers")
            {
                File.AppendAllText(Path.Combine(folder, "customers.txt"), path[1] + " " + body + "\n");
                return null;
            }
            if (request.HttpMethod == "POST" && path.Length == 1 && request.QueryString["file"] != null)
            {
                string uploads = Path.Combine(folder, "uploads", path[0]);
                Directory.CreateDirectory(uploads);
                File.WriteAllBytes(Path.Combine(uploads, Path.GetFileName(request.QueryString["file"])), content.ToArray());
                return null;
            }
            throw new FileNotFoundException();
        }
    }
}
