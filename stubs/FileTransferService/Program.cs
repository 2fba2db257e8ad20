// Stand-in for the installer web service and the Mobilesetup web site, which can't be had here:
// an HttpListener that answers Startup's check and the four SOAP 1.1 operations of the
// FileTransferService proxy from the files of <served folder>/<ApplicationID>/.
// Usage: mono FileTransferService.exe PORT APPS-FOLDER
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace FileTransferServiceStandIn
{
    static class Program
    {
        const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        const string ServiceNamespace = "http://tempuri.org/";

        static void Main(string[] args)
        {
            string appsFolder = args[1];
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Listening on port " + args[0] + ", serving " + Path.GetFullPath(appsFolder));
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                byte[] body;
                if (context.Request.HttpMethod == "POST" && path.Equals("/Mobilesetup/FileTransferService.asmx", StringComparison.OrdinalIgnoreCase))
                {
                    body = Answer(appsFolder, context.Request.InputStream);
                    context.Response.ContentType = "text/xml; charset=utf-8";
                }
                else if (context.Request.HttpMethod == "GET" && path.StartsWith("/Mobilesetup/", StringComparison.OrdinalIgnoreCase))
                {
                    body = Encoding.UTF8.GetBytes("<html><body>Mobilesetup</body></html>");
                    context.Response.ContentType = "text/html";
                }
                else
                {
                    body = new byte[0];
                    context.Response.StatusCode = 404;
                }
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url + " " + context.Response.StatusCode);
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Reads the operation and its ApplicationID from the request envelope and writes the response envelope.
        /// </summary>
        static byte[] Answer(string appsFolder, Stream request)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(request);
            XmlNamespaceManager names = new XmlNamespaceManager(doc.NameTable);
            names.AddNamespace("soap", SoapNamespace);
            XmlElement operation = (XmlElement)doc.SelectSingleNode("/soap:Envelope/soap:Body/*", names);
            string appFolder = Path.Combine(appsFolder, operation["applicationID", ServiceNamespace].InnerText);
            string file = operation.LocalName == "DownloadMobileAppDll" ? "Evtaren.CLS_Mobile.Proxy.dll"
                : operation.LocalName == "DownloadMobileApp" ? "G8CLSR1V21MOBILE.exe" : "Config.xml";
            file = Path.Combine(appFolder, file);
            bool found = File.Exists(file);
            Console.WriteLine(operation.LocalName + " " + file + (found ? "" : " (missing)"));

            MemoryStream response = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(response, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                writer.WriteStartElement("soap", "Envelope", SoapNamespace);
                writer.WriteStartElement("Body", SoapNamespace);
                writer.WriteStartElement(operation.LocalName + "Response", ServiceNamespace);
                if (found)
                {
                    writer.WriteStartElement(operation.LocalName + "Result");
                    if (operation.LocalName == "GetVersionNumberR1V1")
                    {
                        writer.WriteElementString("string", ApplicationVersion(file));
                    }
                    else
                    {
                        byte[] bytes = File.ReadAllBytes(file);
                        writer.WriteBase64(bytes, 0, bytes.Length);
                    }
                    writer.WriteEndElement();
                }
                writer.WriteElementString("status", found ? "SUCCESS" : "FAILED");
                writer.WriteEndDocument();
            }
            return response.ToArray();
        }

        static string ApplicationVersion(string configFile)
        {
            XmlDocument config = new XmlDocument();
            config.XmlResolver = null;
            config.Load(configFile);
            return config.SelectSingleNode("/configuration/appSettings/add[@key='ApplicationVersion']/@value").Value;
        }
    }
}
