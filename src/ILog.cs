using System;
using System.Collections.Generic;
using System.ServiceModel;
using EMSLog.ObjectsType;

namespace EMSLog
{
    /// <summary>
    /// 日志操作接口
    /// </summary>
    [ServiceContract]
    public interface ILog
    {
        /// <summary>
        /// 向系统中添加一个操作日志
        /// </summary>
        /// <param name="oLogInfo">操作日志结构体</param>
        /// <returns>成功Ture，失败False</returns>
        [OperationContract]
        bool WriteOperLog(OperLogInfo oLogInfo);

        /// <summary>
        /// 从系统中读取操作日志
        /// </summary>
        /// <param name="oStartTime">开始时间</param>
        /// <param name="iUserID">操作员ID</param>
        /// <param name="eLogType">操作日志类型</param>
        /// <param name="eState">操作日志操作状态</param>
        /// <param name="oEndTime">结束时间</param>
        /// <returns>成功返回操作日志对象集合，失败返回null</returns>
        [OperationContract]
        List<OperLogInfo> ReadOperLog(int iUserID, ELogType eLogType, EOperLogState eState, DateTime oStartTime, DateTime oEndTime);

        /// <summary>
        /// 向系统中添加一个异常日志
        /// </summary>
        /// <param name="oLogInfo">异常日志结构体</param>
        /// <returns>成功Ture，失败False</returns>
        [OperationContract]
        bool WriteExpLog(ExpLogInfo oLogInfo);

        /// <summary>
        /// 从系统中读取异常日志
        /// </summary>
        /// <param name="oStartTime">开始时间</param>
        /// <param name="iUserID">操作员ID</param>
        /// <param name="eLogType">操作日志类型</param>
        /// <param name="oEndTime">结束时间</param>
        /// <returns>成功返回异常日志对象集合，失败返回null</returns>
        [OperationContract]
        List<ExpLogInfo> ReadExpLog(int iUserID, ELogType eLogType, DateTime oStartTime, DateTime oEndTime);
    }
}
