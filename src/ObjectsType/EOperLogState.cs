using System.Runtime.Serialization;
using EMSLog.Common;

namespace EMSLog.ObjectsType
{
    /// <summary>
    /// 操作日志状态
    /// </summary>
    [DataContract]
    public enum EOperLogState
    {
        /// <summary>
        /// 无效
        /// </summary>
        [EnumDescription("无效状态")]
        [EnumMember]
        None = 0,
        /// <summary>
        /// 操作失败
        /// </summary>
        [EnumDescription("操作失败")]
        [EnumMember]
        Failed,
        /// <summary>
        /// 操作成功
        /// </summary>
        [EnumDescription("操作成功")]
        [EnumMember]
        Succeed
    }
}
