// A small working replacement for the tax agency's services (census of a device, activation with its
// certificate, daily totals, events, and the receipts lottery), for runs and tests off the real servers.
// It listens on http://127.0.0.1:PORT/ (PORT = first argument or RT_AGENCY_PORT), keeps what it
// receives in memory, checks what can be checked and answers from its state: no canned answers.
//
// Adding services: write a file Xxx.cs (no other file changes) holding
//
//     partial class Agency
//     {
//         void RegisterXxx()
//         {
//             Routes["POST /path"] = request => new Response(200, "text");   // request.Body, request.Query
//         }
//     }
//
// The constructor calls every parameterless method whose name starts with "Register". Routes are keyed
// by method and path (no query); a request with no route gets 404. Requests are served one at a time.
// Devices registered at census are shared in Devices (key: the device's id as the census sent it).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;

namespace AgencyStandIn
{
    /// <summary>A received request: method, path, query values, headers and body text (UTF-8).</summary>
    class Request
    {
        public string Method;
        public string Path;
        public NameValueCollection Query;
        public NameValueCollection Headers;
        public string Body;
    }

    /// <summary>An answer: HTTP status, body text and its content type.</summary>
    class Response
    {
        public int Status;
        public string Body;
        public string ContentType;

        public Response(int status, string body, string contentType = "application/xml; charset=utf-8")
        {
            Status = status;
            Body = body;
            ContentType = contentType;
        }
    }

    /// <summary>A device known to the agency, from its census on; the service files add what they keep.</summary>
    partial class Device
    {
        public string Id;
        public DateTime CensusDate;
    }

    partial class Agency
    {
        /// <summary>Handlers by "METHOD /path".</summary>
        readonly Dictionary<string, Func<Request, Response>> Routes = new Dictionary<string, Func<Request, Response>>();
        /// <summary>Devices registered at census, by id.</summary>
        readonly Dictionary<string, Device> Devices = new Dictionary<string, Device>(StringComparer.OrdinalIgnoreCase);

        Agency()
        {
            foreach (MethodInfo m in typeof(Agency).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                if (m.Name.StartsWith("Register") && m.GetParameters().Length == 0)
                    m.Invoke(this, null);
            }
        }

        static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("RT_AGENCY_PORT");
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Agency stand-in listening on http://127.0.0.1:" + port + "/");
            Agency agency = new Agency();
            while (true)
                agency.Serve(listener.GetContext());
        }

        void Serve(HttpListenerContext context)
        {
            Response response;
            try
            {
                Request request = new Request();
                request.Method = context.Request.HttpMethod;
                request.Path = context.Request.Url.AbsolutePath;
                request.Query = context.Request.QueryString;
                request.Headers = context.Request.Headers;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    request.Body = reader.ReadToEnd();
                Func<Request, Response> route;
                response = Routes.TryGetValue(request.Method + " " + request.Path, out route)
                    ? route(request) : new Response(404, "no such service: " + request.Path, "text/plain");
                Console.WriteLine(request.Method + " " + request.Path + " -> " + response.Status);
            }
            catch (Exception ex)
            {
                response = new Response(500, ex.Message, "text/plain");
                Console.WriteLine("error: " + ex);
            }
            try
            {
                byte[] body = Encoding.UTF8.GetBytes(response.Body ?? "");
                context.Response.StatusCode = response.Status;
                context.Response.ContentType = response.ContentType;
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("answer not sent: " + ex.Message);
            }
        }
    }
}
