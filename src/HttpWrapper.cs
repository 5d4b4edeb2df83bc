/*
 * Sends HTTP POST and GET requests for the service layer and returns the response text, plus
 * helpers for percent-encoding, percent-decoding and MD5 hex digests. The public XMLObjectWrapper
 * overloads take the target URL and body from the wrapper and pass them to private POST routines.
 * All request methods on one HttpWrapper lock the same object, so that instance sends one request
 * at a time. The POST routines catch failures, log them, put the exception message into the out
 * string and return false. A leading "OK" in a POST reply is stripped before the text is returned.
 */
using System.Web;
using System.Text;
using System.IO;
using System.Net;
using System;
using System.IO.Compression;
using System.Collections.Generic;
using System.Linq;
using UHFSDK;
using System.Web.Configuration;
using log4net;

namespace UHFServices
{
    /// <summary>
    /// Holds the per-instance lock and the configured URLs; the constructor is public, so instances
    /// created outside Instance get their own lock.
    /// </summary>
    public class HttpWrapper
    {
        private static HttpWrapper _instance = null;

        /// <summary>
        /// Created on first access and the same object is returned on every later access; this
        /// getter takes no lock.
        /// </summary>
        public  static HttpWrapper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new HttpWrapper();
                }
                return _instance;
            }
        }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(HttpWrapper));

        /// <summary>
        /// Shared by every request method of this instance, so concurrent callers wait for the
        /// current request to finish.
        /// </summary>
        private System.Object lockHelper = new System.Object();

        /// <summary>
        /// These fields are copied from Config when each instance is constructed; strServerUrl
        /// starts empty.
        /// </summary>
        public string url = Config.Url;
        public string BackupUrl = Config.Urljy;
        public string strServerUrl = "";
        public string urlyc = Config.Urlyc;
        public HttpWrapper()
	    {
	    }

        /// <summary>
        /// Posts the wrapper's string Body, UTF-8 encoded as a form-urlencoded body, to the
        /// wrapper's Url.
        /// </summary>
        public bool HttpRequest(XMLObjectWrapper XMLWrapper, out string responseStr)
        {
            return HttpRequest(XMLWrapper.Url, "application/x-www-form-urlencoded", XMLWrapper.Body, out responseStr);
        }

        /// <summary>
        /// Posts the wrapper's raw ByteBody unchanged to the wrapper's Url.
        /// </summary>
        public bool HttpByteRequest(XMLObjectWrapper XMLWrapper, out string responseStr)
        {
            return HttpByteRequest(XMLWrapper.Url, "application/x-www-form-urlencoded", XMLWrapper.ByteBody, out responseStr);
        }
        /// <summary>
        /// Forwards to the same private byte routine as the one-argument overload, with
        /// XMLWrapper.Url as the target.
        /// </summary>
        public bool HttpByteRequest(string strServerUrl, XMLObjectWrapper XMLWrapper, out string responseStr)
        {
            return HttpByteRequest(XMLWrapper.Url, "application/x-www-form-urlencoded", XMLWrapper.ByteBody, out responseStr);
        }
        /// <summary>
        /// Takes the same path as HttpRequest(XMLObjectWrapper): the wrapper's string Body is
        /// posted to its Url.
        /// </summary>
        public bool HttpStrRequest(XMLObjectWrapper XMLWrapper, out string responseStr)
        {
            return HttpRequest(XMLWrapper.Url, "application/x-www-form-urlencoded", XMLWrapper.Body, out responseStr);
        }
        //HTTP POST
        private bool HttpRequest(string uri,
                                                 string contentType,
                                                 string str,
                                                 out string result)
        {
            lock (lockHelper)
            {
                // ContentLength must be the UTF-8 byte count, not the character count, because
                // non-ASCII characters take several bytes.
                byte[] paramBytes = System.Text.Encoding.UTF8.GetBytes(str);
                HttpWebRequest myReq =
                    (HttpWebRequest)HttpWebRequest.Create(uri);
                myReq.Credentials = CredentialCache.DefaultCredentials;
                HttpWebResponse response = null;
                result = string.Empty;
                myReq.Method = "POST";
                myReq.ContentType = contentType;
                myReq.ContentLength = paramBytes.Length;
                // This is a process-wide ServicePointManager setting, so it also affects requests
                // made elsewhere in the process after this point.
                System.Net.ServicePointManager.Expect100Continue = false;


                try
                {
                    using (Stream newStream = myReq.GetRequestStream())
                    {
                        newStream.Write(paramBytes, 0, paramBytes.Length);
                    }
                    // GetResponse throws a WebException for error status codes, so reaching this
                    // block means the server answered with a success status.
                    using (HttpWebResponse response2 = (HttpWebResponse)myReq.GetResponse())
                    {
                        using (Stream resStream = response2.GetResponseStream())
                        {
                            StreamReader sr = new StreamReader(resStream);
                            result = sr.ReadToEnd();
                            // For example, a reply "OKdata" is returned as "data"; a reply without
                            // the prefix is returned unchanged.
                            if (result.StartsWith("OK"))
                            {
                                result = result.Remove(0, 2); //部分请求返回结果前有2个字节的乱码
                            }
                            return true;
                        }
                    }

                }
                catch (System.Net.WebException we)
                {
                    // On failure the out string carries the exception message, not a server reply,
                    // so callers must check the bool before using it.
                    result = we.Message;
                    log.Error("上传数据错误", we);
                    myReq.Abort();
                    return false;
                }
                catch (System.Exception ex)
                {
                    myReq.Abort();
                    log.Error("上传数据错误" + ex.ToString());
                    result = ex.Message;
                    return false;
                }
                finally
                {
                    // The response read above is disposed by its using block; this check only acts
                    // if response was assigned.
                    if (response != null)
                        response.Close();
                }
            }
        }

        //HTTP POST
        private bool HttpByteRequest(string uri,
                                                    string contentType,
                                                    byte[] paramBytes,
                                                    out string result)
        {
            lock (lockHelper)
            {
                HttpWebRequest myReq =
                    (HttpWebRequest)HttpWebRequest.Create(uri);
                myReq.Credentials = CredentialCache.DefaultCredentials;
                HttpWebResponse response = null;
                result = string.Empty;
                myReq.Method = "POST";
                myReq.ContentType = contentType;
                myReq.ContentLength = paramBytes.Length;
                System.Net.ServicePointManager.Expect100Continue = false;


                try
                {
                    using (Stream newStream = myReq.GetRequestStream())
                    {
                        if (newStream == null)
                            return false;
                        newStream.Write(paramBytes, 0, paramBytes.Length);
                        newStream.Flush();
                    }
                    // Polls HaveResponse up to 100 times with a one-second sleep, so this can wait
                    // about 100 seconds before GetResponse while holding the lock.
                    int i = 100;
                    while (i > 0)
                    {
                        if (myReq.HaveResponse)
                        {
                            break;
                        }
                        try
                        {
                            System.Threading.Thread.Sleep(1000);
                        }
                        catch { }
                        i--;
                    }
                    // Here the response is kept in the outer variable, so the finally block closes
                    // it on both the success and the failure paths.
                    response = (HttpWebResponse)myReq.GetResponse();
                    using (Stream resStream = response.GetResponseStream())
                    {
                        if (resStream == null)
                            return false;
                        StreamReader sr = new StreamReader(resStream);
                        result = sr.ReadToEnd();
                        if (result.StartsWith("OK"))
                        {
                            result = result.Remove(0, 2); //部分请求返回结果前有2个字节的乱码
                        }
                        return true;
                    }
                }
                catch (System.Net.WebException we)
                {
                    result = we.Message;
                    log.Error("上传数据错误", we);
                    myReq.Abort();
                    return false;
                }
                catch (System.Exception ex)
                {
                    myReq.Abort();
                    log.Error("上传数据错误" + ex.ToString());
                    result = ex.Message;
                    return false;
                }
                finally
                {
                    if (response != null)
                        response.Close();
                }
            }
        }

        //HTTP POST
        public bool HttpRequest(string strServerUrl, 
                                string strUri, 
                                string contentType, 
                                string strRequestBody, 
                                out string responseStr) 
        {
            lock (lockHelper) 
            {
                // The URL is built before the try block, so a null strServerUrl throws to the
                // caller instead of returning false.
                string uri;
                if (!String.IsNullOrEmpty(strUri))
                {
                    if (!strServerUrl.EndsWith("/") && !strUri.StartsWith("/"))
                    {
                        strUri = "/" + strUri;
                    }

                    uri = (strServerUrl + strUri);
                }
                else 
                {
                    uri = strServerUrl;
                }

                byte[] paramBytes = Encoding.UTF8.GetBytes(strRequestBody);

                HttpWebRequest myReq=(HttpWebRequest)HttpWebRequest.Create(uri);
                // An empty proxy makes the request connect directly, ignoring any system or
                // configured proxy.
                myReq.Proxy = GlobalProxySelection.GetEmptyWebProxy();
                myReq.Credentials=CredentialCache.DefaultCredentials;
                HttpWebResponse response = null;
                responseStr = string.Empty ;
                myReq.Method="POST";
                myReq.ContentType = contentType;
                myReq.ContentLength = paramBytes.Length;
                System.Net.ServicePointManager.Expect100Continue = false;


                try 
                { 
                    using(Stream newStream = myReq.GetRequestStream())
                    { 
                        newStream.Write(paramBytes,0,paramBytes.Length);
                    }
                    response = (HttpWebResponse)myReq.GetResponse();
                    using (Stream resStream = response.GetResponseStream())
                    {
                        if (resStream == null)
                            return false;
                        StreamReader sr = new StreamReader(resStream);
                        responseStr = sr.ReadToEnd();
                        // Only one prefix is removed: "OKx" becomes "x" and "/x" becomes "x", but
                        // "OK/x" becomes "/x".
                        if (responseStr.StartsWith("OK")) 
                        {
                            responseStr = responseStr.Remove(0, 2);   //部分请求返回结果前有2个字节的乱码
                        }
                        else if (responseStr.StartsWith("/")) 
                        {
                            responseStr = responseStr.Remove(0, 1);    //返回有乱码             
                        }

                        return true;
                    }

                }
                catch(System.Net.WebException we) 
                {
                    responseStr = we.Message;
                    log.Error("上传数据错误" ,we);
                    myReq.Abort();
                    return false;              
                }
                catch (System.Exception ex)
                {
                    myReq.Abort();
                    log.Error("上传数据错误" + ex.ToString());
                    responseStr = ex.Message;
                    return false;
                }
                finally
                {
                    if (response != null)
                        response.Close();
                }
            }
        }

        //HTTP POST
        private bool HttpRequest(String strServerUrl, 
                                 String strUri, 
                                 String contentType, 
                                 String metadataName, 
                                 String metadataValue, 
                                 out String responseStr) 
        {
            lock (lockHelper) 
            {
                String uri;

                // Unlike the public overload, strUri is not checked for null or empty before the
                // slash test.
                if (!strServerUrl.EndsWith("/") && !strUri.StartsWith("/"))
                {
                    strUri = "/" + strUri;
                }
                uri = strServerUrl + strUri;

                // The same metadataValue is sent both as the request body and as a header value.
                byte[] paramBytes = Encoding.UTF8.GetBytes(metadataValue);
            
                HttpWebRequest myReq=(HttpWebRequest)HttpWebRequest.Create(uri); 
                myReq.Proxy = GlobalProxySelection.GetEmptyWebProxy();
                myReq.Credentials=CredentialCache.DefaultCredentials;
                HttpWebResponse response = null;
                responseStr = string.Empty;
                myReq.Method="POST";
                myReq.ContentType = contentType;
                myReq.ContentLength = paramBytes.Length;

                // Headers.Add parses the "name: value" string, and it throws for restricted header
                // names; that happens before the try block, so the exception reaches the caller.
                myReq.Headers.Add(String.Format("{0}: {1}", metadataName, metadataValue));
                System.Net.ServicePointManager.Expect100Continue = false;


                try 
                {
                    using(Stream newStream = myReq.GetRequestStream())
                    {
                        newStream.Write(paramBytes, 0, paramBytes.Length);
                    }
                    response = (HttpWebResponse)myReq.GetResponse();

                    using (Stream resStream = response.GetResponseStream())
                    {
                        if (resStream == null)
                            return false;

                        StreamReader sr = new StreamReader(resStream);
                        responseStr = sr.ReadToEnd();

                        if (responseStr.StartsWith("OK")) 
                        {
                            responseStr = responseStr.Remove(0, 2);   //部分请求返回结果前有2个字节的乱码
                        }

                        return true;
                    }
                }
                catch(System.Net.WebException we) 
                {	
                    responseStr = we.Message;
                    log.Error("上传数据错误" ,we);   
                    myReq.Abort();
                    return false; 
                }
                catch (System.Exception ex)
                {
                    myReq.Abort();
                    log.Error("上传数据错误" + ex.ToString());
                    responseStr = ex.Message;
                    return false;
                }
                finally
                {
                    if (response != null)
                        response.Close();
                }
            }
        }

        //获取网页内容
        public string DownloadString(string uri) 
        {  
            lock (lockHelper) 
            {
                try 
                {
                    HttpWebRequest wbRequest = WebRequest.Create(uri) as HttpWebRequest;    //实例化 HttpWebRequest（需要进行如下转换） 
                    wbRequest.Method = "GET"; //采用GET方法访问网页
                    wbRequest.KeepAlive = false;    //持久连接为False
                    HttpWebResponse wbResponse = wbRequest.GetResponse() as HttpWebResponse;    //实例化HttpWebResponse
                    Stream receiveStream = wbResponse.GetResponseStream();    //获取来自服务器的数据流
                    // Encoding.Default decodes the reply using the machine's default code page,
                    // not a charset taken from the response.
                    StreamReader sr = new StreamReader(receiveStream, Encoding.Default);
                    string retString = sr.ReadToEnd();
                    sr.Close();
                    receiveStream.Close();
                    return retString;
                }
                catch (Exception ex) 
                {    
                    // Unlike the POST methods, failures here are not logged or turned into a
                    // return value; the exception reaches the caller.
                    throw ex; 
                }
            }
        }

        /// <summary>
        /// Sends a GET request and decodes the reply as GB2312.
        /// </summary>
        public  string SendDataByGET(string url) 
        {
            // Every exception is swallowed below, so an empty return means either a failed request
            // or an empty reply.
            string retString = "";
            lock (lockHelper) 
            {
                HttpWebRequest wbRequest = (HttpWebRequest)WebRequest.Create(url);
                try 
                {
                    wbRequest.Method = "GET"; //采用GET方法访问网页
                    HttpWebResponse wbResponse = (HttpWebResponse)wbRequest.GetResponse();
                    Stream receiveStream = wbResponse.GetResponseStream();
                    StreamReader sr = new StreamReader(receiveStream, Encoding.GetEncoding("gb2312"));
                    retString = sr.ReadToEnd();
                    sr.Close();
                    receiveStream.Close();
                } 
                catch (Exception) 
                {
                }
                return retString;
            }
        }

        //URLENCODE 编码
        public string GBKUrlEncode(String str)
        {
            StringBuilder sb = new StringBuilder();
            char[] ch = str.ToCharArray();
            for (int i = 0; i < ch.Length; i++)
            {
                // The escaped characters are the backslash, braces, codes 31 to 47 (space through
                // '/', including '%') and 58 to 64 (':' through '@'). Letters, digits, other ASCII
                // such as '_' or '~', and non-ASCII text such as Chinese are appended unchanged.
                if (ch[i] == '\\' || ch[i] == '{' || ch[i] == '}' || ((ch[i] < 48 && ch[i] > 30) || (57 < ch[i] && ch[i] < 65)))
                {
                    // The hex digits come from Convert.ToString with base 16, so they are
                    // lowercase and not padded. Every matched character is ASCII and maps to one
                    // byte of at least 0x1F, so the result is always two digits: ' ' becomes "%20"
                    // and '/' becomes "%2f".
                    sb.Append("%" + Convert.ToString(Encoding.GetEncoding("GB2312").GetBytes(ch[i].ToString())[0], 16));
                }
                else
                {
                    sb.Append(ch[i]);
                }
            }
            return sb.ToString();
        }

        //URLENCODE 解码
        public string UrlDecode(string str) 
        {
            StringBuilder sb = new StringBuilder();
            char[] ch = str.ToCharArray();
            for (int i = 0; i < ch.Length; i++) 
            {
                // A '%' is decoded only when two more characters follow it. For example, "a%20b"
                // gives 'a', then the two hex digits 20 become a space, then 'b'. A trailing "%"
                // or "%2" is copied as is.
                if (ch[i] == '%' && i + 2 < ch.Length) 
                {
                    // Each escape becomes one char with that byte's value (0 to 255), so
                    // multi-byte sequences are not combined into a single character. Non-hex
                    // digits after '%' make uint.Parse throw a FormatException.
                    char c = (char)uint.Parse(ch[i + 1].ToString() + ch[i + 2].ToString(), System.Globalization.NumberStyles.AllowHexSpecifier);
                    sb.Append(c);
                    // These two increments, plus the loop's own increment, step past the '%' and
                    // both hex digits.
                    i++;i++;
                }
                else
                {
                    sb.Append(ch[i]);
                }
            }
            return  sb.ToString();
        }

    }


    /// <summary>
    /// Produces MD5 digests as hex strings.
    /// </summary>
    public class MD5Manager
    {
        #region 散列转换
        public static string Encrypt(string value)
        {
            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] s = System.Text.Encoding.UTF8.GetBytes(value);
            // Each of the 16 hash bytes becomes two uppercase hex digits, and the whole string is
            // then lowercased, giving 32 lowercase hex characters. The input is hashed as UTF-8
            // bytes.
            return md5.ComputeHash(s).Aggregate("", (current, t) => current + t.ToString("X2")).ToLower();
        }
        #endregion
    }
}
