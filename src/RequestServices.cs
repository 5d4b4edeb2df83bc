/*
 * Wraps each server call as one static method: it builds a request object or a sorted dictionary
 * from its arguments, takes the endpoint string that ConvertEnum.GetDisplayAttribute returns for
 * an ApiEnum member, and hands both to RequestApi.Request, returning its ReturnMsg unchanged. No
 * state is kept between calls, so the methods can run in any order. Login turns any exception into
 * a null result, while every other method rethrows what it catches, so callers must handle a null
 * from Login and exceptions from the rest.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using Newtonsoft.Json;
using Entities;
using System.Runtime.CompilerServices;
using log4net;

namespace UHFServices
{
    public class RequestServices
    {
       
        /// <summary>
        /// Instances carry no state; every member shown is static and can be called without
        /// constructing one.
        /// </summary>
        public RequestServices()
        {

        }

        /// <summary>
        /// 用户登录
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ReturnMsg Login(UserLogin u)
        {
            // Any exception from the request is swallowed and turned into null, so callers must
            // check for null before reading the result.
            try
            {
                return RequestApi.Request(u, ConvertEnum.GetDisplayAttribute(ApiEnum.TaskLogin));//登录接口
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// 入库上传
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ReturnMsg ScanData1(List<ScanList> scanlist, string pdasn, string scanType="0")
        {
            try
            {
               
                // data_size is the list count as text, for example "3" for three scanned items; a
                // null scanlist throws here and the catch below rethrows it.
                return RequestApi.Request(new ScanData() { pda_sn = pdasn, list = scanlist, data_size = scanlist.Count.ToString() }, ConvertEnum.GetDisplayAttribute(ApiEnum.Save));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 消耗品任务单核实
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ReturnMsg FfCheckSure(int applyId)
        {
            try
            {

                // The payload is a SortedDictionary holding the single key applyId rather than a
                // typed request object.
                return RequestApi.Request(new SortedDictionary<string, object>{
                {"applyId", applyId},
            }, ConvertEnum.GetDisplayAttribute(ApiEnum.FfCheckSure));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 单板出厂任务核实
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ReturnMsg DbCheckSure(int taskId)
        {
            try
            {

                // Same single-key dictionary shape as FfCheckSure, keyed taskId, sent to the
                // DbCheckSure endpoint.
                return RequestApi.Request(new SortedDictionary<string, object>{
                {"taskId", taskId},
            }, ConvertEnum.GetDisplayAttribute(ApiEnum.DbCheckSure));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 消耗品上传
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ReturnMsg ScanData2(List<string> scanlist, string scanMandId, string scanSite, string scanTime, string scanType)
        {
            try
            {
               
                // The scan list goes out as tagIfids alongside scanMandId, scanSite, scanType and
                // scanTime, all passed through without checks.
                return RequestApi.Request(new ScanData1() { scanMandId = scanMandId, tagIfids = scanlist, scanSite = scanSite, scanType = scanType, scanTime = scanTime }, ConvertEnum.GetDisplayAttribute(ApiEnum.ypsave));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 获取任务列表
        /// </summary>
        /// <param name="applyType"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ReturnMsg GetTask(string fcount, int applyType, int page)
        {
            try
            {
                // Parameter names differ from the payload fields: fcount becomes staffAcount,
                // applyType becomes ApplyType and page becomes pageNum.
                return RequestApi.Request(new MyTask() { staffAcount = fcount, ApplyType = applyType, pageNum = page }, ConvertEnum.GetDisplayAttribute(ApiEnum.ZWTaskList));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 获取任务列表
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ReturnMsg GetATask(string fcount, int taskType, string api, int page)
        {
            try
            {
                // The payload type depends on the endpoint string: when api equals the FfTaskList
                // endpoint, fcount is sent as staffAcount in a MyTaskdOut; for any other api it is
                // sent as siteCode in a MyTaskdIn, so fcount "S01" with another api sends siteCode
                // "S01". A null api throws here and is rethrown.
                if (api.Equals(ConvertEnum.GetDisplayAttribute(ApiEnum.FfTaskList)))
                {
                    return RequestApi.Request(new MyTaskdOut { staffAcount = fcount, taskType = taskType, pageNum = page }, api);
                }
                else
                {
                    return RequestApi.Request(new MyTaskdIn { siteCode = fcount, taskType = taskType, pageNum = page }, api);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 任务核实
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ReturnMsg CheckTask(int taskId, int type)
        {
            try
            {
                // type and taskId are sent together to the SethjTask endpoint; neither value is
                // checked here.
                return RequestApi.Request(new mytask1() { type = type, taskId = taskId }, ConvertEnum.GetDisplayAttribute(ApiEnum.SethjTask));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 任务核实
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ReturnMsg SurekTask(int taskId)
        {
            try
            {
                // Sends only taskId, to the endpoint string for ApiEnum.GetUploadPath.
                return RequestApi.Request(new mytask2() { taskId = taskId }, ConvertEnum.GetDisplayAttribute(ApiEnum.GetUploadPath));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 获取整机维修信息
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ReturnMsg GetRepairInfoByTagIfid(string rfid)
        {
            try
            {
                // The rfid argument is sent as tagIfid, one tag identifier per request.
                return RequestApi.Request(new repairInfo() { tagIfid = rfid }, ConvertEnum.GetDisplayAttribute(ApiEnum.GetRepairInfoByTagIfid));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 工厂人员入库
        /// </summary>
        /// <param name="scanData"></param>
        /// <param name="pdasn"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ReturnMsg ScanDataFactoryStockIn(ScanListFactory scanData, string pdasn)
        {
            try
            {
                // scanData is forwarded as is, so the caller must fill it completely; this method
                // and ScanDataWarehouseStockIn differ only in the endpoint.
                return RequestApi.Request(scanData, ConvertEnum.GetDisplayAttribute(ApiEnum.FactoryStockIn));//入库核实

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 工厂人员入库(制定仓库)
        /// </summary>
        /// <param name="scanData"></param>
        /// <param name="pdasn"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ReturnMsg ScanDataWarehouseStockIn(ScanListFactory scanData, string pdasn)
        {
            try
            {
                // Same payload as ScanDataFactoryStockIn, sent to the WarehouseFactoryStockIn
                // endpoint instead.
                return RequestApi.Request(scanData, ConvertEnum.GetDisplayAttribute(ApiEnum.WarehouseFactoryStockIn));//入库核实

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


    }
}
