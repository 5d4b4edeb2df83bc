/*
 * Checks the helpers that work without a network: the MD5 and hex helpers, the two signature
 * builders, the two URL coders, and the Body and hashes of an XMLObjectWrapper. The expected
 * strings fix the exact output of each helper, so a change in encoding, case or field order fails
 * one of these tests.
 */
using System;
using System.Collections.Generic;
using Entities;
using UHFServices;
using Xunit;

namespace UHFServices.Tests
{
    /// <summary>
    /// The jobs that need no server: hashes and signatures, URL coding, the signed sync body. In
    /// the stand-in's collection, so that HttpWrapper reads its settings first.
    /// </summary>
    [Collection("stand-in")]
    public class OfflineTests
    {
        [Fact]
        public void HashesAreLowercaseHexMd5()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5Manager.Encrypt("abc"));
            // A null encoding name gives the same digest as MD5Manager. The two calls on the same
            // Chinese text differ only in the encoding name, so that name picks the byte encoding
            // that is hashed.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", RequestApi.MD5Encode("abc", null));
            Assert.Equal("a7bac2239fcdcb3a067903d8077c4a07", RequestApi.MD5Encode("中文", "UTF-8"));
            Assert.Equal("bcce109775e8e1972e9f5fcda3e12895", RequestApi.MD5Encode("中文", "GBK"));
            // Each byte becomes two hex digits, with leading zeros kept: 0x0a gives "0a", not "a".
            Assert.Equal("000aff", RequestApi.byteArrayToHexString(new byte[] { 0x00, 0x0a, 0xff }));
            // GetTimeStamp1 counts milliseconds since the Unix epoch in UTC. The 5 s window allows
            // for clock drift between the two reads.
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
            Assert.InRange(RequestApi.GetTimeStamp1(), now - 5000, now + 5000);
        }

        [Fact]
        public void CreatesignWrapsTagAndSendTimeInTheSecret()
        {
            string time = "";
            string sign = RequestApi.Createsign(new repairInfo { tagIfid = "T1" }, ref time);
            Assert.NotEqual("", time);
            // Createsign fills time through ref with the sendTime it signed, so the caller can
            // send the same value.
            Assert.Equal(MD5Manager.Encrypt("YOUR_APP_SECRETtagIfidT1sendTime" + time + "YOUR_APP_SECRET"), sign);
        }

        [Fact]
        public void Createsign1SignsKeysInOrderAndLeavesOutANullScanMandId()
        {
            string time = "";
            ScanListFactory scan = new ScanListFactory
            {
                scanMandId = null,
                tagIfids = new List<string> { "ab-1" },
                scanSite = "site 1",
                scanTime = "2026-12-13 08:30:00",
                scanType = "a"
            };
            string sign = RequestApi.Createsign1(scan, ref time);
            // The expected string shows URL coding with a space as "+" and uppercase escapes like
            // %3A. The null scanMandId is missing. The whole coded tagIfids JSON is upper-cased,
            // so "ab-1" is signed as "AB-1".
            Assert.Equal(MD5Manager.Encrypt("YOUR_APP_SECRETscanSitesite+1scanTime2026-12-13+08%3A30%3A00scanTypeasendTime" + time + "tagIfids%5B%22AB-1%22%5DYOUR_APP_SECRET"), sign);
        }

        [Fact]
        public void UrlCodingEncodesPunctuationAndDecodesIt()
        {
            HttpWrapper http = HttpWrapper.Instance;
            Assert.Equal("a%2fb%3ac%7bd%7d%5c", http.GBKUrlEncode("a/b:c{d}\\"));
            Assert.Equal("a/b:c{d}\\", http.UrlDecode("a%2fb%3ac%7bd%7d%5c"));
            XMLObjectWrapper xml = new XMLObjectWrapper("http://127.0.0.1/", new byte[0]);
            // XMLObjectWrapper's coder escapes the punctuation in lowercase but leaves the Chinese
            // character as it is.
            Assert.Equal("a%2fb%3ac%7bd%7d中", xml.GBKUrlEncode("a/b:c{d}中"));
            Assert.Equal("a/b:c", xml.UrlDecode("a%2fb%3ac"));
        }

        [Fact]
        public void SyncBodyIsUrlCodedDataHashNameAndVersion()
        {
            XMLObjectWrapper xml = new XMLObjectWrapper("http://127.0.0.1/", "x y");
            // Body is four braced parts: the URL-coded data (the space as %20), HashData's result
            // URL-coded (each "=" as %3d), a fixed name, and "1".
            Assert.Equal("{x%20y},{SbBVyBZMY8JYZXW5HlTa3w%3d%3d},{扫描信息同步},{1}", xml.Body);
            Assert.Equal("SbBVyBZMY8JYZXW5HlTa3w==", xml.HashData("x y"));
            Assert.Equal("vM4Ql3Xo4Zcun1/No+EolQ==", xml.HashDataGBK("中文"));
            Assert.Equal("p7rCI5/NyzoGeQPYB3xKBw==", xml.HashDataUTF("中文"));
            // HashData0X gives the GBK MD5 of the Chinese text in uppercase hex.
            Assert.Equal("BCCE109775E8E1972E9F5FCDA3E12895", xml.HashData0X("中文"));
        }
    }
}
