using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Entities
{
    /// <summary>
    /// A server's answer.
    /// </summary>
    public class ReturnMsg
    {
        public bool success { get; set; }
        public string status { get; set; }
        public string errorCode { get; set; }
        public string errorMsg { get; set; }
        public string message { get; set; }
        public object data { get; set; }
    }

    /// <summary>
    /// A signed request.
    /// </summary>
    public class ReqModel
    {
        public string api { get; set; }
        public string userCode { get; set; }
        public object data { get; set; }
        public string data_digest { get; set; }
    }

    /// <summary>
    /// What a login sends.
    /// </summary>
    public class UserLogin
    {
        public string staffAcount { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// One scanned tag.
    /// </summary>
    public class ScanList
    {
        public string tagIfid { get; set; }
    }

    /// <summary>
    /// A stock-in upload.
    /// </summary>
    public class ScanData
    {
        public string pda_sn { get; set; }
        public List<ScanList> list { get; set; }
        public string data_size { get; set; }
    }

    /// <summary>
    /// Tags scanned at one site for one work order.
    /// </summary>
    public class ScanData1
    {
        public string scanMandId { get; set; }
        public List<string> tagIfids { get; set; }
        public string scanSite { get; set; }
        public string scanType { get; set; }
        public string scanTime { get; set; }
    }

    /// <summary>
    /// A factory or warehouse stock-in.
    /// </summary>
    public class ScanListFactory : ScanData1
    {
    }

    /// <summary>
    /// A task list query by staff.
    /// </summary>
    public class MyTask
    {
        public string staffAcount { get; set; }
        public int ApplyType { get; set; }
        public int pageNum { get; set; }
    }

    /// <summary>
    /// An outgoing task list query by staff.
    /// </summary>
    public class MyTaskdOut
    {
        public string staffAcount { get; set; }
        public int taskType { get; set; }
        public int pageNum { get; set; }
    }

    /// <summary>
    /// An incoming task list query by site.
    /// </summary>
    public class MyTaskdIn
    {
        public string siteCode { get; set; }
        public int taskType { get; set; }
        public int pageNum { get; set; }
    }

    /// <summary>
    /// A task check.
    /// </summary>
    public class mytask1
    {
        public int type { get; set; }
        public int taskId { get; set; }
    }

    /// <summary>
    /// A task's upload path query.
    /// </summary>
    public class mytask2
    {
        public int taskId { get; set; }
    }

    /// <summary>
    /// A repair-info query by tag.
    /// </summary>
    public class repairInfo
    {
        public string tagIfid { get; set; }
    }

    /// <summary>
    /// The server's apis; each Display name is the api that is routed and signed on.
    /// </summary>
    public enum ApiEnum
    {
        [Display(Name = "user/login")]
        TaskLogin,
        [Display(Name = "scan/save")]
        Save,
        [Display(Name = "ff/checkSure")]
        FfCheckSure,
        [Display(Name = "db/checkSure")]
        DbCheckSure,
        [Display(Name = "returnBag")]
        ypsave,
        [Display(Name = "zw/taskList")]
        ZWTaskList,
        [Display(Name = "ff/taskList")]
        FfTaskList,
        [Display(Name = "hj/setTask")]
        SethjTask,
        [Display(Name = "task/getUploadPath")]
        GetUploadPath,
        [Display(Name = "enterPackage")]
        GetRepairInfoByTagIfid,
        [Display(Name = "scanInfo")]
        FactoryStockIn,
        [Display(Name = "scanPo")]
        WarehouseFactoryStockIn
    }

    public static class ConvertEnum
    {
        /// <summary>
        /// The Display name of an api.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetDisplayAttribute(ApiEnum api)
        {
            return typeof(ApiEnum).GetField(api.ToString()).GetCustomAttribute<DisplayAttribute>().Name;
        }
    }
}
