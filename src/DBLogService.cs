/*
 * Acts as the single-instance service that writes and reads operation logs and exception logs,
 * kept in one table per month. A write validates the record through LogDBAccess, takes the table
 * name from the month of the record's CreateTime, creates that table if it does not exist yet, and
 * then inserts. A read turns the requested period into month ranges with PluginTools.GetMonthDics
 * in the configured order and passes them to LogDBAccess for the query. Each call first resets the
 * per-thread error text, then fills it with a Chinese message when the call returns false or an
 * empty list.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.ServiceModel;


using EMSLog.Common;
using EMSLog.ObjectsType;
namespace EMSLog
{
    /// <summary>
    /// 描述:DBLogService类为所有日志服务实现类。
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    // 需要注意的是InstanceMode有以下三个选项:
    //			PerSession 为每个连接开一个实例。
    //			PerCall	 每次调用开一个实例
    //			Single 使用单一实例来管理所有连进来的用户，
    // 由于PerSession需要WSHttpBinding以上的绑定支持，故使用Single单一实例来管理。
    //需要注意的是使用Single的情况下有一个前提，就是类的实现必须是线程安全的，才能用来响应多个用户的请求。
    public class DBLogService:ILog
    {        
        #region 构造对象

        /// <summary>
        /// 构造对象
        /// </summary>
        public DBLogService()
        {
            // One LogDBAccess is created per service object. In single-instance mode every request
            // uses this same object, and its Error text is read right after each call that fails.
            goDBAccess = new LogDBAccess();
        }

        #endregion

        #region 获取服务端错误消息

        LogDBAccess goDBAccess;
        /// <summary>
        /// 获取异常信息
        /// </summary>
        public string Error
        {
            // The failure text of the latest call made on the calling thread; callers read it after
            // a call returns false or an empty list, and another client's call does not touch it.
            get { return gsError ?? String.Empty; }

        }
        /// <summary>
        /// Each thread has its own copy, which starts as null; that is why Error uses ??.
        /// </summary>
        [ThreadStatic]
        static string gsError;

        #endregion    

        #region 插入操作日志

        /// <summary>
        /// 插入操作日志 
        /// </summary>
        /// <param name="oLogInfo">日志实体</param>
        /// <returns>成功返回true，失败返回false</returns>
        public bool WriteOperLog(OperLogInfo oLogInfo)
        {
            // Error holds only the result of the caller's latest call, so it is reset at the start
            // of every operation.
            gsError = String.Empty;
            #region 输入验证

            // 验证输入的日志实体
            if (!goDBAccess.CheckOperLogInput(oLogInfo))
            {
                // The validator's error text follows the Chinese prefix on a new line.
                gsError = DataDics.Exp_WriteOperLog + "\r\n" + goDBAccess.Error;
                return false;
            }            

          

            #endregion

            #region 插入操作日志           


            // The table follows the record's own CreateTime, so a record dated March 2012 goes
            // into OperationLog201203 regardless of the current date.
            string oTableName = PluginTools.GetMonthLogTable(OperLogInfo.TableName, oLogInfo.CreateTime);
            // 如果当前表不存在则创建进行操作。
            if (!goDBAccess.IsHaveTable( oTableName))
            {
                // A failed creation stops the write before any insert.
                if (!goDBAccess.CreateOperLogTable(oTableName))
                {
                    gsError = DataDics.Exp_WriteOperLog + "\r\n" + goDBAccess.Error;
                    return false;

                }
            }


           

            if (goDBAccess.InsertOperLog(oLogInfo, oTableName))
            {
                return true;
            }
            else
            {
                gsError = DataDics.Exp_WriteOperLog + "\r\n" + goDBAccess.Error;
                return false;
            }
            #endregion
        }

        #endregion

        #region 查询操作日志

        /// <summary>
        /// 查询操作日志
        /// </summary>
        /// <param name="iUserID">用户ID为0表示任意用户</param>
        /// <param name="eLogType">日志类型 为ALLLogType表示任意用户</param>
        /// <param name="eState">状态</param>
        /// <param name="oStartTime">查询开始时间，为默认值时表示不使用</param>
        /// <param name="oEndTime">查询结束时间，为默认值时表示不使用</param>
        /// <returns>返回查询结果</returns>
        public List<OperLogInfo> ReadOperLog(int iUserID, ELogType eLogType, EOperLogState eState, DateTime oStartTime, DateTime oEndTime)
        {
            gsError = String.Empty;

            // When both dates are default DateTime, the dictionary is null and is passed on as
            // null.
            Dictionary<DateTime, DateTime> oDTStartEnd = PluginTools.GetMonthDics(oStartTime, oEndTime, LogConfig.Instance.ReturnOrder);
            // The enum values are passed as their integer codes.
            List<OperLogInfo> oLogInfos = goDBAccess.SelectOperLog(iUserID, (int)eLogType,  (int)eState, oDTStartEnd);

            // An empty result is returned unchanged; only Error tells the client that nothing was
            // found.
            if (oLogInfos == null || oLogInfos.Count == 0)
            {
                gsError = DataDics.Exp_ReadOperLog + "\r\n" + DataDics.Exp_NotHaveLogs;
            }

            return oLogInfos;
        }

        #endregion

        #region 插入异常日志

        /// <summary>
        /// 插入异常日志
        /// </summary>
        /// <param name="oLogInfo">异常日志对象</param>
        /// <returns>成功返回true，失败返回false</returns>
        public bool WriteExpLog(ExpLogInfo oLogInfo)
        {
            gsError = String.Empty;
            #region 输入验证
            // 验证输入的异常日志实体
            if (!goDBAccess.CheckExpLogInput(oLogInfo))
            {
                // Here the prefix and the validator's text are joined by a colon, not the newline
                // used on the other failure paths.
                gsError = DataDics.Exp_WriteExpLog + ":" + goDBAccess.Error;
                return false;
            }           

            #endregion

            #region 插入异常日志            


            // The target table is ExceptionLog followed by the yyyyMM of CreateTime.
            string oTableName = PluginTools.GetMonthLogTable(ExpLogInfo.TableName, oLogInfo.CreateTime);

            // 如果当前表不存在则创建进行操作。
            if (!goDBAccess.IsHaveTable(oTableName))
            {
                if (!goDBAccess.CreateExpLogTable(oTableName))
                {
                    gsError = DataDics.Exp_WriteExpLog + "\r\n" + goDBAccess.Error;
                    return false;
                }
            }


           

            if (goDBAccess.InsertExpLog(oLogInfo, oTableName))
            {
                return true;
            }
            else
            {
                gsError = DataDics.Exp_WriteExpLog + "\r\n" + goDBAccess.Error;
                return false;
            }
            #endregion
        }

        #endregion

        #region 查询异常日志

        /// <summary>
        /// 查询异常日志
        /// </summary>
        /// <param name="iUserID">用户ID为0表示任意用户</param>
        /// <param name="eLogType">日志类型 为ALLLogType表示任意用户</param>
        /// <param name="oStartTime">查询开始时间，为默认值时表示不使用</param>
        /// <param name="oEndTime">查询结束时间，为默认值时表示不使用</param>
        /// <returns>执行失败则返回null</returns>
        public List<ExpLogInfo> ReadExpLog(int iUserID, ELogType eLogType, DateTime oStartTime, DateTime oEndTime)
        {
            gsError = String.Empty;

            Dictionary<DateTime, DateTime> oDTStartEnd = PluginTools.GetMonthDics(oStartTime, oEndTime, LogConfig.Instance.ReturnOrder);

           


            // Exception logs have no state filter, so only the user, the type and the month ranges
            // are passed.
            List<ExpLogInfo> oLogInfos = goDBAccess.SelectExpLog(iUserID, (int)eLogType, oDTStartEnd);

            if (oLogInfos == null || oLogInfos.Count == 0)
            {
                gsError = DataDics.Exp_ReadExpLog + "\r\n" + DataDics.Exp_NotHaveLogs;
            }

            return oLogInfos;
        }

        #endregion
    }
}
