/*
 * Packages an outgoing request as a URL plus either a string body or a raw byte body. The string
 * constructor builds four brace-wrapped, percent-escaped fields: the payload, its salted MD5 from
 * HashData, a fixed label and "1". The other methods percent-decode text or produce MD5 digests as
 * Base64 or uppercase hex.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

namespace UHFServices
{
    public class XMLObjectWrapper
    {
        /// <summary>
        /// Byte count of the raw payload: UTF-8 bytes of the string body, or the array length for a
        /// byte body.
        /// </summary>
        int _length;
        string _url;
        string _body;
        /// <summary>
        /// Each constructor sets only one of Body and ByteBody, leaving the other null.
        /// </summary>
        byte[] _bodyByte;
        string _imagename;

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }
        public string Body
        {
            get { return _body; }
            set { _body = value; }
        }
        public byte[] ByteBody
        {
            get { return _bodyByte; }
            set { _bodyByte = value; }
        }
        public string ImageName
        {
            get { return _imagename; }
            set { _imagename = value; }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public XMLObjectWrapper(string uri, string body)
        {
            this.Url = uri;
            // Braces inside fields are escaped as %7b and %7d, so the "},{" separators stay
            // unambiguous; body "a b" gives first field {a%20b}.
            this.Body = "{" + GBKUrlEncode(body) + "},{" + GBKUrlEncode(HashData(body)) + "},{" + GBKUrlEncode("扫描信息同步") + "},{" + GBKUrlEncode("1") + "}";
            // Counted on the unescaped body, so it generally differs from the length of Body.
            _length = Encoding.UTF8.GetByteCount(body);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public XMLObjectWrapper(string uri, byte[] body)
        {
            this.Url = uri;
            this.ByteBody = body;
            _length = body.Length;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GBKUrlEncode(string str)
        {
            StringBuilder sb = new StringBuilder();
            char[] cs = str.ToCharArray();

            for (int i = 0; i < cs.Length; i++)
            {
                // Escapes '{', '}', code points 31 to 47 and 58 to 64 (':' through '@'); letters,
                // digits and non-ASCII text pass through unchanged.
                if (cs[i] == '{' || cs[i] == '}' || (cs[i] < ('0') && (cs[i] > 30)) ||
                (cs[i] > ('9') && cs[i] < ('A')))
                {
                    // Writes the first GBK byte in unpadded lowercase hex; escaped characters are
                    // all at least 31, so two digits result, e.g. ':' gives %3a.
                    sb.Append("%" + Convert.ToString(Encoding.GetEncoding("GBK").GetBytes(cs[i].ToString())[0], 16));
                }
                else
                {
                    sb.Append(cs[i]);
                }

            }
            return sb.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string UrlDecode(string str)
        {
            StringBuilder sb = new StringBuilder();
            char[] cs = str.ToCharArray();
            for (int i = 0; i < cs.Length; i++)
            {
                // A '%' needs two following characters, otherwise it is copied literally; a
                // non-hex pair makes uint.Parse throw FormatException.
                if (cs[i] == '%' && i + 2 < cs.Length)
                {
                    char c = (char)uint.Parse(cs[i + 1].ToString() + cs[i + 2].ToString(), System.Globalization.NumberStyles.AllowHexSpecifier);
                    sb.Append(c);
                    // Skips the two hex digits, so "%7b" decodes to '{'.
                    i++; i++;
                }
                else
                {
                    sb.Append(cs[i]);
                }
            }

            return sb.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string HashData(string data)
        {
            // The fixed suffix makes this differ from HashDataGBK on the same input; the 16-byte
            // digest becomes 24 Base64 characters.
            byte[] stringdata = Encoding.GetEncoding("GBK").GetBytes(data + "YOUR_SIGNING_SALT");

            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

            return Convert.ToBase64String(md5.ComputeHash(stringdata));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string HashDataGBK(string data)
        {
            byte[] stringdata = Encoding.GetEncoding("GBK").GetBytes(data);

            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

            return Convert.ToBase64String(md5.ComputeHash(stringdata));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string HashDataUTF(string data)
        {
            // Like HashDataGBK but over UTF-8 bytes, so non-ASCII input hashes differently.
            byte[] stringdata = Encoding.UTF8.GetBytes(data);

            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

            return Convert.ToBase64String(md5.ComputeHash(stringdata));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string HashData0X(string data)
        {
            byte[] stringdata = Encoding.GetEncoding("GBK").GetBytes(data);

            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

            char[] hexDigits = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

            byte[] md = md5.ComputeHash(stringdata);

            StringBuilder sb = new StringBuilder("");
            for (int i = 0; i < md.Length; i++)
            {
                // High nibble first: byte 0x3C yields "3C", giving 32 uppercase hex characters.
                int val = md[i] & 0xf0;
                val >>= 4;
                sb.Append(hexDigits[val]);
                val = md[i] & 0xf;
                sb.Append(hexDigits[val]);
            }
            return sb.ToString();
        }
    }
}
