// Stand-in for the scan/MES server that UHFServices posts to, not the real server. It checks each
// data_digest the way the client makes it, remembers the tags that are stocked in with their
// scanMandId, and answers a repair-info query with the work order that the tag came in with.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MesServer
{
    /// <summary>
    /// Listens through an HttpListener on a background thread and answers every request in Serve. A
    /// request that is not a POST gets its own path and query back. A DoScan form post is checked
    /// against the MD5 of its compact data JSON plus userToken and echoed. A post under the mes
    /// interfaces path is routed by its last path segment and checked against that api's digest.
    /// Stock-in and return-bag posts store each tag with its scanMandId in workOrders, and an
    /// enterPackage query reads the tag back from there. Other paths and apis answer "OK" followed
    /// by the body, and any exception becomes a 500 carrying its message.
    /// </summary>
    public class Program
    {
        private const string userToken = "YOUR_USER_TOKEN";
        private const string appSecret = "YOUR_APP_SECRET";

        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        /// <summary>
        /// Each tag received, with the scanMandId that it came with.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> workOrders = new ConcurrentDictionary<string, string>();

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8903/";
            Start(prefix);
            Console.WriteLine("MesServer stand-in listening on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Serves on prefix from a background thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Start(string prefix)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    Serve(listener.GetContext());
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Serve(HttpListenerContext context)
        {
            string answer;
            try
            {
                string path = context.Request.Url.AbsolutePath;
                if (context.Request.HttpMethod != "POST")
                {
                    answer = context.Request.Url.PathAndQuery;
                }
                else
                {
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    if (path.EndsWith("/service/do/DoScan"))
                    {
                        answer = DoScan(HttpUtility.ParseQueryString(body));
                    }
                    else if (path.Contains("/pmes/bscm/base/mes/interfaces/"))
                    {
                        answer = Interfaces(path.Substring(path.LastIndexOf('/') + 1), body);
                    }
                    else
                    {
                        answer = "OK" + body;
                    }
                }
            }
            catch (Exception ex)
            {
                context.Response.StatusCode = 500;
                answer = ex.Message;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// A form post: a signed parm, or the plain fields api, userCode and data.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string DoScan(System.Collections.Specialized.NameValueCollection form)
        {
            if (form["parm"] == null)
            {
                return JsonConvert.SerializeObject(new { success = true, status = "200", message = form["api"], data = form["data"] });
            }
            JObject request = JsonConvert.DeserializeObject<JObject>(form["parm"], settings);
            if (Md5(request["data"].ToString(Formatting.None) + userToken) != (string)request["data_digest"])
            {
                return "{\"success\":false,\"status\":\"401\",\"errorCode\":\"401\",\"errorMsg\":\"data_digest mismatch\"}";
            }
            return JsonConvert.SerializeObject(new { success = true, status = "200", errorCode = "0", message = (string)request["api"], data = request["data"] });
        }

        /// <summary>
        /// A {"d":{data, data_digest, sendTime}} post to one of the mes interfaces.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string Interfaces(string api, string body)
        {
            JToken d = JsonConvert.DeserializeObject<JObject>(body, settings)["d"];
            JToken data = d["data"];
            string sendTime = (string)d["sendTime"];
            string digest;
            if (api == "scanInfo" || api == "scanPo")
            {
                digest = ScanDigest(data, sendTime);
            }
            else if (api == "enterPackage")
            {
                digest = Md5(appSecret + "tagIfid" + (string)data["tagIfid"] + "sendTime" + sendTime + appSecret);
            }
            else if (api == "returnBag")
            {
                digest = Md5(data.ToString(Formatting.None) + userToken);
            }
            else
            {
                return "OK" + body;
            }
            if (digest != (string)d["data_digest"])
            {
                return "{\"statusCode\":\"401\",\"message\":\"data_digest mismatch\"}";
            }
            if (api == "enterPackage")
            {
                string workOrder;
                if (workOrders.TryGetValue((string)data["tagIfid"], out workOrder))
                {
                    return JsonConvert.SerializeObject(new { statusCode = "200", message = "ok", data = new { returnCodeMode = "200", error_mes = (string)null, blizlOrderNo = workOrder } });
                }
                return JsonConvert.SerializeObject(new { statusCode = "200", message = "ok", data = new { returnCodeMode = "404", error_mes = "unknown tag", blizlOrderNo = (string)null } });
            }
            JArray tags = (JArray)data["tagIfids"];
            foreach (JToken tag in tags)
            {
                workOrders[(string)tag] = (string)data["scanMandId"];
            }
            return JsonConvert.SerializeObject(new { statusCode = "200", message = tags.Count + " tags received" });
        }

        /// <summary>
        /// The digest of a stock-in: the secret, then each field's name and URL-coded value in key
        /// order, a null scanMandId left out, scanTime and tagIfids upper-cased, then the secret.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ScanDigest(JToken data, string sendTime)
        {
            StringBuilder sb = new StringBuilder(appSecret);
            if ((string)data["scanMandId"] != null)
            {
                sb.Append("scanMandId").Append(Encode((string)data["scanMandId"]));
            }
            sb.Append("scanSite").Append(Encode((string)data["scanSite"]));
            sb.Append("scanTime").Append(Encode((string)data["scanTime"]).ToUpper());
            sb.Append("scanType").Append(Encode((string)data["scanType"]));
            sb.Append("sendTime").Append(Encode(sendTime));
            sb.Append("tagIfids").Append(Encode(data["tagIfids"].ToString(Formatting.None)).ToUpper());
            sb.Append(appSecret);
            return Md5(sb.ToString());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string Encode(string value)
        {
            return HttpUtility.UrlEncode(value, Encoding.UTF8);
        }

        /// <summary>
        /// Lowercase hex MD5 of the UTF-8 bytes of value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string Md5(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(value)))
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
