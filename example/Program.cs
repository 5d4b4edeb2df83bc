using System;
using System.Collections.Generic;
using System.Linq;
using Entities;
using Newtonsoft.Json;
using UHFServices;

namespace Example
{
    /// <summary>
    /// Logs in, reads the task list, stocks in the tags given as arguments and asks the work order
    /// of each, against the server named by the Url setting.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            string server = HttpWrapper.Instance.url;
            RequestApi.urladress = server + "/service/do/DoScan";
            RequestApi.urYtourl = server;
            RequestApi.urYtourlReturnBag = server;

            Print("login", RequestServices.Login(new UserLogin { staffAcount = "operator", password = "secret" }));
            Print("task list", RequestServices.GetTask("operator", 1, 1));
            ScanListFactory stockIn = new ScanListFactory
            {
                scanMandId = "WO-" + DateTime.Now.ToString("yyyyMMdd"),
                tagIfids = args.ToList(),
                scanSite = "factory",
                scanType = "4",
                scanTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };
            Print("stock-in", RequestServices.ScanDataFactoryStockIn(stockIn, "PDA-01"));
            foreach (string tag in args)
            {
                Print("repair info " + tag, RequestServices.GetRepairInfoByTagIfid(tag));
            }
        }

        private static void Print(string what, ReturnMsg msg)
        {
            Console.WriteLine(what + ": " + JsonConvert.SerializeObject(msg));
        }
    }
}
