using System.Runtime.Serialization;

namespace EMSLog.ObjectsType
{
    /// <summary>
    /// 日志类型 
    /// </summary>
    [DataContract]
    public enum ELogType
    {
        /// <summary>
        /// 无效
        /// </summary>
        [EnumMember]
        None = 0,
        /// <summary>
        /// 登录
        /// </summary>
        [EnumMember]
        Login,
        /// <summary>
        /// 退出
        /// </summary>
        [EnumMember]
        Logout,
        /// <summary>
        /// 增加
        /// </summary>
        [EnumMember]
        Add,
        /// <summary>
        /// 删除
        /// </summary>
        [EnumMember]
        Delete,
        /// <summary>
        /// 查询
        /// </summary>
        [EnumMember]
        Select,
        /// <summary>
        /// 修改
        /// </summary>
        [EnumMember]
        Update,
        /// <summary>
        /// 启动服务
        /// </summary>
        [EnumMember]
        ServiceStart,
        /// <summary>
        /// 关闭服务
        /// </summary>
        [EnumMember]
        ServiceClose,
        /// <summary>
        /// 其它操作
        /// </summary>
        [EnumMember]
        OtherOperation
    }
}
