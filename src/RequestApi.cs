/*
 * Sends scan, repair and bag records to remote HTTP services and builds the MD5 signatures those
 * services check. Request is the entry point: it picks a signing scheme by api name, packs the
 * result into a ReqModel, and hands it to one of two transports. RequestPost form-posts a JSON
 * "parm" field to urladress, while RequestPost1 posts a JSON body wrapped as {"d": {...}} to a
 * path under urYtourl or urYtourlReturnBag. All state is held in static fields, so every caller
 * shares the same endpoints and credentials. IsOnline and the MD5 hex helpers stand on their own.
 */
using Entities;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Serialization;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;

namespace UHFServices
{
    public class RequestApi
    {


        /// <summary>
        /// userCode is sent in every ReqModel. userToken is appended to the JSON of the data to
        /// sign any api that has no dedicated signer.
        /// </summary>
        private static string userCode = "YOUR_USER_CODE";
        private static string userToken = "YOUR_USER_TOKEN";


        /// <summary>
        /// Base addresses that RequestPost1 puts in front of
        /// "/pmes/bscm/base/mes/interfaces/&lt;api&gt;". urYtourlReturnBag is used only for
        /// returnBag, and urYtourl for the other three wrapped apis. Both start empty.
        /// </summary>
        public static string urYtourl = "";
        public static string urYtourlReturnBag = "";
        /// <summary>
        /// Returns true only when urladress equals one fixed address, compared as an exact string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool isTEST()
        {
            if(urladress== "http://203.0.113.10:8903/app/scan/DoScan")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Public and mutable; both RequestPost overloads post to whatever it holds at call time.
        /// </summary>
        public static string urladress = "http://203.0.113.20/service/do/DoScan";

        /// <summary>
        /// 适配方法
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ReturnMsg Request<T>(T data, string api)
        {
            // Any exception from signing, encoding or posting is caught below and returned as
            // errorMsg on a fresh ReturnMsg. Callers therefore get a ReturnMsg rather than an
            // exception.
            ReturnMsg msg = new ReturnMsg();
            try
            {
                // Only the form-posting RequestPost(ReqModel) reads this url-encoded ToString
                // form. The JSON paths send the object itself.
                string encodedData = HttpUtility.UrlEncode(data.ToString());
                string sign = "";
                string sendTime = "";
                // Createsign and Createsign1 also write the time they signed into sendTime through
                // ref. This lets RequestPost1 send the exact timestamp that went into the digest.
                // For example, "enterPackage" uses Createsign, and "scanPo" uses Createsign1.
                if (api.Equals("enterPackage"))
                {
                    sign = Createsign(data, ref sendTime);
                }
                else if (api.Equals("scanInfo") || api.Equals("scanPo"))
                {
                    sign = Createsign1(data, ref sendTime);
                }
                else
                {
                    sign = MD5Manager.Encrypt(JsonConvert.SerializeObject(data) + userToken);
                }

                ReqModel reqModel = new ReqModel() { api = api, userCode = userCode, data = encodedData, data_digest = sign };
                // These four apis use the wrapped {"d": {...}} JSON body and take sendTime with them;
                // all others go through the form-posted RequestPost. returnBag arrives here with
                // an empty sendTime, so RequestPost1 makes its own time stamp.
                if (api.Equals("returnBag") || api.Equals("enterPackage") || api.Equals("scanInfo") || api.Equals("scanPo"))
                {
                    msg = RequestPost1(data, reqModel, sendTime);
                }
                else
                {
                    msg = RequestPost(data, reqModel);
                }
                return msg;

            }
            catch (Exception ex)
            {
                msg.errorMsg = ex.Message;
                return msg;
            }

        }


        /// <summary>
        /// Posts api, userCode and data as three form fields, with no data_digest. The reply is
        /// read as UTF-8 and mapped onto ReturnMsg by JavaScriptSerializer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ReturnMsg RequestPost(ReqModel model)
        {
            ReturnMsg msg = new ReturnMsg();
            string str = "";

            try
            {
                WebClient client = new WebClient();
                NameValueCollection collection = new NameValueCollection();
                collection.Add("api", model.api);
                collection.Add("userCode", model.userCode);
                collection.Add("data", model.data.ToString());

                byte[] result = client.UploadValues(urladress, collection);
                str = Encoding.UTF8.GetString(result);
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                return serializer.Deserialize<ReturnMsg>(str);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Dispatches on model.api to one of three branches, each casting o to the type that api
        /// carries. Any other api name skips every branch and returns an empty ReturnMsg.
        /// Exceptions inside a branch are rethrown, so when called from Request they end up in
        /// Request's errorMsg.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ReturnMsg RequestPost1(Object o, ReqModel model, string time)
        {

            ReturnMsg msg = new ReturnMsg();
            // Keys in a SortedDictionary serialize in key order, so map always lists data,
            // data_digest, sendTime.
            SortedDictionary<string, Object> map = new SortedDictionary<string, Object>();
            SortedDictionary<string, Object> body = new SortedDictionary<string, Object>();

            map.Add("data_digest", model.data_digest);
            // Only returnBag reaches here with an empty time. The other wrapped apis bring the
            // time used in their signature.
            if (string.IsNullOrEmpty(time))
            {
                time = GetTimeStamp1().ToString();

            }
            map.Add("sendTime", time);

            if (model.api.Equals("scanPo") || model.api.Equals("scanInfo"))
            {
                ScanListFactory scanList = o as ScanListFactory;

                try
                {
                    map.Add("data", scanList);
                    body.Add("d", map);
                    string reString = JsonConvert.SerializeObject(body);
                    WebClient webClient = new WebClient();
                    webClient.Encoding = Encoding.UTF8;
                    // The reply must be a JSON object with a statusCode key. A missing key makes
                    // the indexer throw KeyNotFoundException, which leaves through the catch.
                    Dictionary<string, Object> resultObj = JsonConvert.DeserializeObject<Dictionary<string, Object>>(webClient.UploadString(urYtourl + "/pmes/bscm/base/mes/interfaces/" + model.api, reString));
                    // statusCode is compared as text, so 200 and "200" both count as success. Any
                    // other value gives errorCode "-1" and success false.
                    if (resultObj["statusCode"].ToString() == "200")
                    {
                        // scanType only chooses which console line is written; success handling is
                        // the same for every scanType.
                        if (scanList.scanType.Equals("2"))
                        {
                            Console.WriteLine("退装配现场打包点：" + model.api);
                        }
                        else if (scanList.scanType.Equals("4"))
                        {
                            Console.WriteLine("成品打包点：" + model.api);
                        }
                        msg.data = "";
                        msg.success = true;
                        msg.message = resultObj["message"].ToString();
                        msg.errorCode = resultObj["statusCode"].ToString();
                        msg.status = resultObj["statusCode"].ToString();

                    }
                    else
                    {
                        // The server's own message and code are dropped here; every non-200 reply
                        // produces the same fixed errorMsg and message.
                        msg.errorCode = "-1";
                        msg.success = false;
                        msg.errorMsg = "请求异常";
                        msg.message = "请求异常";
                    }
                    webClient.Dispose();
                }
                catch (Exception e)
                {
                    msg.errorMsg = e.Message;
                    throw e;
                }
            }
            else if (model.api.Equals("enterPackage"))
            {
                repairInfo repairInfo = o as repairInfo;
                try
                {
                    map.Add("data", repairInfo);
                    body.Add("d", map);
                    WebClient webClient = new WebClient();
                    webClient.Encoding = Encoding.UTF8;
                    // Same request shape as the scan branch, but its result carries a nested data
                    // object that is read further below.
                    Dictionary<string, Object> resultObj = JsonConvert.DeserializeObject<Dictionary<string, Object>>(webClient.UploadString(urYtourl + "/pmes/bscm/base/mes/interfaces/" + model.api, JsonConvert.SerializeObject(body)));
                    if (resultObj["statusCode"].ToString() == "200")
                    {

                        Console.WriteLine("条码：" + repairInfo.tagIfid + "在现场回修区：" + model.api);

                        // resultObj["data"] comes back as a JSON token, so its text is parsed a
                        // second time into a dictionary. The keys returnCodeMode, error_mes and
                        // blizlOrderNo must all exist, or the indexer throws.
                        Dictionary<string, Object> returnData = JsonConvert.DeserializeObject<Dictionary<string, Object>>(resultObj["data"].ToString());
                        string returnCodeMode = returnData["returnCodeMode"].ToString();


                        // An empty returnCodeMode is treated as "200". Any other code, for example
                        // "301", is passed through unchanged in msg.data while success stays true.
                        if (returnCodeMode.Equals("200") || returnCodeMode.Equals(""))
                        {
                            returnCodeMode = "200";
                        }

                        msg.data = returnCodeMode;
                        msg.success = true;
                        // A JSON null value stays null in the dictionary, so that part of the
                        // message is skipped. For example, error_mes "x" and blizlOrderNo "W1"
                        // give "消息：x) 工单编码：W1".
                        if (returnData["error_mes"] != null)
                        {
                            msg.message = "消息：" + returnData["error_mes"].ToString() + ") ";
                        }
                        if (returnData["blizlOrderNo"] != null)
                        {
                            msg.message = msg.message + "工单编码：" + returnData["blizlOrderNo"].ToString();
                        }


                    }
                    else
                    {
                        msg.errorCode = "-1";
                        msg.success = false;
                        msg.errorMsg = "请求异常";
                        msg.message = "请求异常";
                    }
                    webClient.Dispose();
                }
                catch (Exception e)
                {
                    msg.errorMsg = e.Message;
                    throw e;
                }
            }
            else if (model.api.Equals("returnBag"))
            {
                ScanData1 scanData = o as ScanData1;
                try
                {
                    map.Add("data", scanData);
                    body.Add("d", map);
                    String reString = JsonConvert.SerializeObject(body);
                    WebClient webClient = new WebClient();
                    webClient.Encoding = Encoding.UTF8;
                    // The only branch that uses urYtourlReturnBag. Its data_digest is the
                    // userToken MD5 built in Request.
                    Dictionary<string, Object> resultObj = JsonConvert.DeserializeObject<Dictionary<string, Object>>(webClient.UploadString(urYtourlReturnBag + "/pmes/bscm/base/mes/interfaces/" + model.api, reString));
                    if (resultObj["statusCode"].ToString() == "200")
                    {
                        msg.data = "";
                        msg.success = true;
                        msg.message = resultObj["message"].ToString();
                        msg.errorCode = resultObj["statusCode"].ToString();
                        msg.status = resultObj["statusCode"].ToString();
                    }
                    else
                    {
                        msg.errorCode = "-1";
                        msg.success = false;
                        msg.errorMsg = "请求异常";
                        msg.message = "请求异常";
                    }
                    webClient.Dispose();
                }
                catch (Exception e)
                {
                    msg.errorMsg = e.Message;
                    throw e;
                }
            }


            return msg;




        }

        /// <summary>
        /// Unlike the one-argument overload, the whole request, including data_digest and the
        /// unencoded object o, travels as one JSON string in the form field "parm".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ReturnMsg RequestPost(Object o, ReqModel model)
        {
            ReturnMsg msg = new ReturnMsg();
            string str = "";
            try
            {

                // SortedDictionary fixes the key order in the JSON as api, data, data_digest,
                // userCode.
                string reString = JsonConvert.SerializeObject(new SortedDictionary<string, Object>()
                {
                  
                    { "api", model.api },
                    { "userCode" ,model.userCode},
                    { "data" ,o},
                    {"data_digest",model.data_digest }

                });
                WebClient client = new WebClient();
                client.Encoding = Encoding.UTF8;
                NameValueCollection collection = new NameValueCollection();
                collection.Add("parm", reString);
                byte[] result = client.UploadValues(urladress, collection);
                str = Encoding.UTF8.GetString(result);
                // These two apis map the reply with JavaScriptSerializer, and all others use
                // Json.NET. Switching one would change how field names and types are bound.
                if (model.api.Equals("scan/queryInfoByNum") || model.api.Equals("mes/queryMesInfo"))
                {
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    msg = serializer.Deserialize<ReturnMsg>(str);

                }
                else
                {
                    msg = JsonConvert.DeserializeObject<ReturnMsg>(str);
                }
                client.Dispose();
                return msg;


            }
            catch (Exception ex)
            {
                msg.errorMsg = ex.Message;
                throw ex;
            }
        }


        /// <summary>
        /// Checks connectivity by pinging the host of a fixed public site. Any exception, such as a
        /// failed DNS lookup, is swallowed and reported as false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Boolean IsOnline()
        {
            string url = "http://www.baidu.com/";
            Boolean state = false;
            try
            {
                if (string.IsNullOrEmpty(url)) return state;
                string host = GetHost(url);
                // GetHost returns the scheme and trailing slash along with the host, so both are
                // stripped to leave a bare name that Ping accepts.
                host = host.Replace("http://", "").TrimEnd('/');//替换开头http://
                Ping ping = new Ping();


                if (ping.Send(host).Status == IPStatus.Success)
                {
                    state = true;
                }

            }
            catch (Exception)
            {

            }
            return state;
        }
        //获取域名地址

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetHost(string url)
        {
            // The dots in the host part are unescaped, so they match any character, not only ".".
            // If several matches occur, the last one wins; a url with no match gives an empty
            // string.
            string pattern = @"(([a-zA-z]+://)(\w+.\w+.\w+.\w+)*(/\s*))";
            string domain = "";
            foreach (Match match in Regex.Matches(url, pattern))
            {
                domain = match.ToString();
            }

            return domain;
        }

        /// <summary>
        /// 获取当前系统时间的时间戳
        /// </summary>
        /// <returns>时间戳</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long GetTimeStamp1()
        {
            // Milliseconds since 1970-01-01 UTC, rounded to a whole number; 1.5 seconds after the
            // epoch gives 1500.
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return Convert.ToInt64(ts.TotalMilliseconds);
        }

        /// <summary>
        /// Signs enterPackage as MD5(secret + "tagIfid" + tagIfid + "sendTime" + time + secret).
        /// For example, tagIfid "A1" at time "1000" hashes secret + "tagIfidA1sendTime1000" +
        /// secret. o must be a repairInfo, or the cast yields null and reading tagIfid throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Createsign(Object o, ref string time)
        {
            repairInfo repairInfo = o as repairInfo;
            time = GetTimeStamp1().ToString();
            String appSecret = "YOUR_APP_SECRET";
            StringBuilder sb = new StringBuilder();
            sb.Append(appSecret);
            sb.Append("tagIfid" + repairInfo.tagIfid);
            sb.Append("sendTime" + time);
            sb.Append(appSecret);
            return MD5Manager.Encrypt(sb.ToString());

        }



        /// <summary>
        /// Signs scanInfo and scanPo by concatenating name and value pairs in sorted key order
        /// between two copies of the secret, then hashing with MD5Manager.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Createsign1(Object o, ref string time)
        {

            ScanListFactory scanList = o as ScanListFactory;
            string appSecret = "YOUR_APP_SECRET";
            time = GetTimeStamp1().ToString();
            Dictionary<string, string> dictMap = new Dictionary<string, string>();
            dictMap.Add("scanMandId", scanList.scanMandId);
            dictMap.Add("scanSite", scanList.scanSite);
            dictMap.Add("scanTime", scanList.scanTime);
            dictMap.Add("scanType", scanList.scanType);
            // tagIfids is serialized to JSON, url-encoded and uppercased here, so the loop appends
            // it without further encoding.
            dictMap.Add("tagIfids", HttpUtility.UrlEncode(JsonConvert.SerializeObject(scanList.tagIfids), Encoding.UTF8).ToUpper());
            dictMap.Add("sendTime", time);
            ArrayList akeys = new ArrayList();
            akeys.AddRange(dictMap.Keys);
            // The default sort gives scanMandId, scanSite, scanTime, scanType, sendTime, tagIfids.
            // The receiver must rebuild the string in this same order for the digests to match.
            akeys.Sort();
            StringBuilder sb = new StringBuilder();
            sb.Append(appSecret);
            foreach (string v in akeys)
            {
                // Only scanMandId may be null, and its pair is then left out. A null scanSite,
                // scanTime or scanType throws at ToString instead.
                if (v.Equals("scanMandId") && dictMap[v] == null)
                  
                    continue;
                else
                {
                    if (v.Equals("tagIfids"))
                    {
                        sb.Append(v).Append(dictMap[v]);
                    }
                    else if (v.Equals("scanTime"))
                    {
                        // Uppercasing after encoding changes both the hex escapes and the letters
                        // themselves. For example, "ab:c" becomes "ab%3ac" and then "AB%3AC",
                        // while scanSite keeps its lowercase "%3a".
                        sb.Append(v).Append(HttpUtility.UrlEncode(dictMap[v].ToString(), Encoding.UTF8).ToUpper());
                    }
                    else
                    {
                        sb.Append(v).Append(HttpUtility.UrlEncode(dictMap[v].ToString(), Encoding.UTF8));
                    }



                }


            }
            sb.Append(appSecret);

            return MD5Manager.Encrypt(sb.ToString());


        }






        /// <summary>
        /// When charsetname is null or empty, the platform default encoding is used, so the same
        /// text can hash differently on machines with different defaults.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string MD5Encode(string origin, string charsetname)
        {
            Encoding encoding = string.IsNullOrEmpty(charsetname) ? Encoding.Default : Encoding.GetEncoding(charsetname);
            return byteArrayToHexString(System.Security.Cryptography.MD5.Create().ComputeHash(encoding.GetBytes(origin)));
        }


        /// <summary>
        /// Writes two lowercase hex digits per byte, so { 0x0A, 0xFF } becomes "0aff" and a 16-byte
        /// MD5 becomes 32 characters.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string byteArrayToHexString(byte[] b)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte v in b)
            {
                sb.Append(v.ToString("x2"));
            }
            return sb.ToString();
        }

    }
}
