// Stand-in for the SyvoTia update web service (SyvoTiaAppServices.asmx), not the real server: a small
// HttpListener that answers the SOAP 1.1 call GetLastKnownVersion from the data file Apps.xml beside it.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace SyvoTiaAppServicesStandIn
{
    public static class Program
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Ns = "http://SyvoTia.example/DJExtractor/SyvoTiaAppServices";

        // Usage: SyvoTiaAppServicesStandIn.exe PORT
        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]));
            Console.WriteLine("SyvoTiaAppServices stand-in listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on the port for every host name, since the calls come through the proxy setting with the service's own host, and answers each call on a background thread.
        /// </summary>
        public static void Start(int port)
        {
            XElement apps = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Apps.xml"));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + port + "/SyvoTiaAppServices/SyvoTiaAppServices.asmx/");
            listener.Start();
            new Thread(() => { while (true) Answer(listener.GetContext(), apps); }) { IsBackground = true }.Start();
        }

        static void Answer(HttpListenerContext context, XElement apps)
        {
            string name = (string)XElement.Load(context.Request.InputStream).Descendants(Ns + "AppName").FirstOrDefault();
            XElement app = apps.Elements("App").FirstOrDefault(a => (string)a.Element("AppName") == name);
            XElement body;
            if (app == null)
            {
                context.Response.StatusCode = 500;
                body = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"),
                    new XElement("faultstring", "Unknown application: " + name));
            }
            else
                body = new XElement(Ns + "GetLastKnownVersionResponse", new XElement(Ns + "GetLastKnownVersionResult",
                    app.Elements().Select(e => new XElement(Ns + e.Name.LocalName, e.Value))));
            XElement envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", body));
            byte[] data = Encoding.UTF8.GetBytes(envelope.ToString());
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
    }
}
