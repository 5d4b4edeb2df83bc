using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Entities;
using Newtonsoft.Json.Linq;
using UHFServices;
using Xunit;

namespace UHFServices.Tests
{
    /// <summary>
    /// Starts the stand-in once, at the Url setting. HttpWrapper is made before any test runs
    /// HttpUtility, which under Mono hides the settings from later reads in a test AppDomain.
    /// </summary>
    public class StandIn
    {
        public StandIn()
        {
            // HttpListener prefixes must end in a slash, so one is appended. The tests join their
            // paths onto url with a slash of their own.
            MesServer.Program.Start(HttpWrapper.Instance.url + "/");
        }
    }

    /// <summary>
    /// One collection, so that the tests run one at a time: RequestApi's addresses are static.
    /// </summary>
    [CollectionDefinition("stand-in")]
    public class StandInCollection : ICollectionFixture<StandIn>
    {
    }

    /// <summary>
    /// The jobs that talk to a server, against the stand-in.
    /// </summary>
    [Collection("stand-in")]
    public class ServerTests
    {
        private static readonly string server = HttpWrapper.Instance.url;

        /// <summary>
        /// xUnit builds a new instance for each test, so these lines undo any address an earlier
        /// test changed.
        /// </summary>
        public ServerTests()
        {
            RequestApi.urladress = server + "/service/do/DoScan";
            RequestApi.urYtourl = server;
            RequestApi.urYtourlReturnBag = server;
        }

        /// <summary>
        /// Site, type and time are fixed. Passing null for scanMandId gives the warehouse case.
        /// </summary>
        private static ScanListFactory StockIn(string scanMandId, params string[] tags)
        {
            return new ScanListFactory { scanMandId = scanMandId, tagIfids = new List<string>(tags), scanSite = "site 1", scanType = "4", scanTime = "2026-12-13 08:30:00" };
        }

        [Fact]
        public void LoginIsSignedAndRead()
        {
            ReturnMsg msg = RequestServices.Login(new UserLogin { staffAcount = "张三", password = "pw" });
            Assert.True(msg.success, msg.errorMsg);
            Assert.Equal("user/login", msg.message);
            Assert.Equal("张三", (string)((JObject)msg.data)["staffAcount"]);
        }

        [Fact]
        public void StockInUploadSendsTheScanList()
        {
            ReturnMsg msg = RequestServices.ScanData1(new List<ScanList> { new ScanList { tagIfid = "A" }, new ScanList { tagIfid = "B" } }, "PDA-1");
            Assert.True(msg.success, msg.errorMsg);
            Assert.Equal("scan/save", msg.message);
            // data_size is the list count as a string: two tags give "2".
            Assert.Equal("2", (string)((JObject)msg.data)["data_size"]);
            Assert.Equal("B", (string)((JObject)msg.data)["list"][1]["tagIfid"]);
        }

        [Fact]
        public void TaskChecksSendTheirIds()
        {
            // Each check sends its id under its own key: FfCheckSure as applyId and DbCheckSure as
            // taskId. CheckTask(13, 2) sends type 2.
            ReturnMsg msg = RequestServices.FfCheckSure(11);
            Assert.Equal("ff/checkSure", msg.message);
            Assert.Equal(11, (int)((JObject)msg.data)["applyId"]);
            msg = RequestServices.DbCheckSure(12);
            Assert.Equal("db/checkSure", msg.message);
            Assert.Equal(12, (int)((JObject)msg.data)["taskId"]);
            msg = RequestServices.CheckTask(13, 2);
            Assert.Equal("hj/setTask", msg.message);
            Assert.Equal(2, (int)((JObject)msg.data)["type"]);
            msg = RequestServices.SurekTask(14);
            Assert.True(msg.success, msg.errorMsg);
            Assert.Equal("task/getUploadPath", msg.message);
            Assert.Equal(14, (int)((JObject)msg.data)["taskId"]);
        }

        [Fact]
        public void TaskListsSendStaffOrSite()
        {
            ReturnMsg msg = RequestServices.GetTask("staff", 3, 2);
            Assert.Equal("zw/taskList", msg.message);
            Assert.Equal(3, (int)((JObject)msg.data)["ApplyType"]);
            // The api name picks the query shape. For ff/taskList the first argument goes into
            // staffAcount, and for db/taskList it goes into siteCode.
            msg = RequestServices.GetATask("staff", 4, "ff/taskList", 1);
            Assert.Equal("ff/taskList", msg.message);
            Assert.Equal("staff", (string)((JObject)msg.data)["staffAcount"]);
            msg = RequestServices.GetATask("site", 4, "db/taskList", 1);
            Assert.Equal("db/taskList", msg.message);
            Assert.Equal("site", (string)((JObject)msg.data)["siteCode"]);
        }

        [Fact]
        public void FactoryStockInIsSignedAndAccepted()
        {
            ReturnMsg msg = RequestServices.ScanDataFactoryStockIn(StockIn("WO-5", "F1", "F2"), "PDA-1");
            Assert.True(msg.success, msg.errorMsg);
            Assert.Equal("200", msg.status);
            Assert.Equal("2 tags received", msg.message);
        }

        [Fact]
        public void WarehouseStockInWithoutScanMandIdIsAccepted()
        {
            ReturnMsg msg = RequestServices.ScanDataWarehouseStockIn(StockIn(null, "W1"), "PDA-1");
            Assert.True(msg.success, msg.errorMsg);
            Assert.Equal("1 tags received", msg.message);
        }

        [Fact]
        public void ReturnBagGoesToItsOwnAddress()
        {
            RequestApi.urYtourl = "";
            ReturnMsg msg = RequestServices.ScanData2(new List<string> { "R1" }, "WO-7", "site", "2026-12-13 08:30:00", "2");
            Assert.True(msg.success, msg.errorMsg);
            Assert.Equal("1 tags received", msg.message);
        }

        [Fact]
        public void RepairInfoGivesTheWorkOrderOfAStockedTag()
        {
            Assert.True(RequestServices.ScanDataFactoryStockIn(StockIn("WO-8", "P8"), "PDA-1").success);
            ReturnMsg msg = RequestServices.GetRepairInfoByTagIfid("P8");
            Assert.True(msg.success);
            Assert.Equal("200", msg.data);
            Assert.Equal("工单编码：WO-8", msg.message);

            msg = RequestServices.GetRepairInfoByTagIfid("never-stocked");
            Assert.Equal("404", msg.data);
            Assert.Equal("消息：unknown tag) ", msg.message);
        }

        [Fact]
        public void OtherApisGoAsLoginOrAsFormFields()
        {
            ReturnMsg msg = RequestApi.Request(new SortedDictionary<string, object> { { "num", "N1" } }, "scan/queryInfoByNum");
            Assert.True(msg.success, msg.errorMsg);
            Assert.Equal("N1", ((Dictionary<string, object>)msg.data)["num"]);
            msg = RequestApi.RequestPost(new ReqModel { api = "any/api", userCode = "U1", data = "D1" });
            Assert.Equal("any/api", msg.message);
            Assert.Equal("D1", msg.data);
        }

        [Fact]
        public void OfflineHereAndTestModeOnlyAtTheTestAddress()
        {
            Assert.False(RequestApi.IsOnline());
            Assert.False(RequestApi.isTEST());
            // isTEST turns true only once urladress is this address.
            RequestApi.urladress = "http://203.0.113.10:8903/app/scan/DoScan";
            Assert.True(RequestApi.isTEST());
        }

        [Fact]
        public void HttpHelpersPostAndGet()
        {
            // These values come from the test project's configuration.
            Assert.Equal("http://127.0.0.1:18904", HttpWrapper.Instance.BackupUrl);
            Assert.Equal("http://127.0.0.1:18905", HttpWrapper.Instance.urlyc);
            string reply;
            Assert.True(HttpWrapper.Instance.HttpRequest(new XMLObjectWrapper(server + "/sync", "x y"), out reply));
            Assert.Equal("{x%20y},{SbBVyBZMY8JYZXW5HlTa3w%3d%3d},{扫描信息同步},{1}", reply);
            Assert.True(HttpWrapper.Instance.HttpStrRequest(new XMLObjectWrapper(server + "/sync", "z"), out reply));
            Assert.StartsWith("{z},", reply);
            Assert.True(HttpWrapper.Instance.HttpRequest(server, "echo", "text/plain", "body", out reply));
            Assert.Equal("body", reply);
            Assert.Equal("/page?q=1", HttpWrapper.Instance.DownloadString(server + "/page?q=1"));
            Assert.Equal("/page?q=2", HttpWrapper.Instance.SendDataByGET(server + "/page?q=2"));
        }

        [Fact]
        public void HttpByteRequestPostsBytes()
        {
            string reply;
            Assert.True(HttpWrapper.Instance.HttpByteRequest(new XMLObjectWrapper(server + "/bytes", Encoding.UTF8.GetBytes("raw")), out reply));
            Assert.Equal("raw", reply);
        }

        [Fact]
        public void WrongDigestIsRefused()
        {
            ReturnMsg msg = RequestApi.RequestPost1(StockIn("WO-9", "X9"), new ReqModel { api = "scanInfo", data_digest = "wrong" }, "1");
            Assert.False(msg.success);
            Assert.Equal("-1", msg.errorCode);
        }

        [Fact]
        public void UnreachableServerGivesAnError()
        {
            // Binding port 0 gets a free port, and stopping the listener leaves nothing on it. The
            // request then fails to connect, and Request returns an error message rather than
            // throwing.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            RequestApi.urladress = "http://127.0.0.1:" + port + "/service/do/DoScan";
            ReturnMsg msg = RequestApi.Request(new mytask2 { taskId = 1 }, "hj/setTask");
            Assert.False(msg.success);
            Assert.NotNull(msg.errorMsg);
        }
    }
}
