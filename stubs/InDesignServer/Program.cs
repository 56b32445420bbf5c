/*
 * Stand-in for the layout server (InDesign Server), which can't be had here: a SOAP service on a
 * loopback port that answers RunScript with error number 0 and, as the script's result, a text
 * made from the request (the script and its arguments). Each call is logged as one line.
 * Usage: InDesignServer.exe [port] [log file]
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace InDesignServer
{
    public static class Program
    {
        private const string SoapNamespace = "http://ns.adobe.com/InDesign/soap/";

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 18383;
            var logFile = args.Length > 1 ? args[1] : null;
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            Console.WriteLine("InDesign Server stand-in listening on port {0}", port);
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Answer(context, logFile);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
            }
        }

        private static void Answer(HttpListenerContext context, string logFile)
        {
            XDocument request;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                request = XDocument.Parse(reader.ReadToEnd());
            }
            var parameters = request.Descendants().First(e => e.Name.LocalName == "runScriptParameters");
            Func<string, string> field = name => parameters.Elements().Where(e => e.Name.LocalName == name).Select(e => e.Value).FirstOrDefault() ?? string.Empty;
            var arguments = parameters.Descendants().Where(e => e.Name.LocalName == "item" || e.Name.LocalName == "IDSP-ScriptArg")
                .Select(e => e.Elements().First(n => n.Name.LocalName == "name").Value + "=" + e.Elements().First(n => n.Name.LocalName == "value").Value);
            var script = field("scriptFile").Length > 0 ? field("scriptFile") : "(script text of " + field("scriptText").Length + " characters)";
            var result = string.Format("{0} [{1}] {2}", script, field("scriptLanguage"), string.Join("; ", arguments));

            var line = DateTime.Now.ToString("s") + " RunScript " + result;
            Console.WriteLine(line);
            if (logFile != null)
            {
                File.AppendAllText(logFile, line + Environment.NewLine);
            }

            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
            XNamespace ns = SoapNamespace;
            // Every call reports success, with errorNumber 0 and an empty errorString, whatever
            // the script or its arguments and even when the named script file doesn't exist.
            // InDesign Server itself runs the script and reports a failure with a non-zero error
            // number and its text.
            var response = new XDocument(new XElement(soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soap", soap),
                new XAttribute(XNamespace.Xmlns + "xsi", xsi),
                new XAttribute(XNamespace.Xmlns + "xsd", "http://www.w3.org/2001/XMLSchema"),
                new XElement(soap + "Body",
                    new XElement(ns + "RunScriptResponse",
                        new XElement(ns + "errorNumber", 0),
                        new XElement(ns + "errorString", string.Empty),
                        new XElement(ns + "scriptResult",
                            new XElement(ns + "data", new XAttribute(xsi + "type", "xsd:string"), result))))));
            var body = Encoding.UTF8.GetBytes(response.Declaration + response.ToString(SaveOptions.DisableFormatting));
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
