namespace EMSLog.Common
{
    /// <summary>
    /// 系统静态常量对象
    /// </summary>
    class DataDics
    {
        #region 服务类异常提示

        /// <summary>
        /// 写操作日志失败
        /// </summary>
        public static readonly string Exp_WriteOperLog = "写操作日志失败";
        /// <summary>
        /// 读操作日志失败
        /// </summary>
        public static readonly string Exp_ReadOperLog = "读操作日志失败";
        /// <summary>
        /// 写异常日志失败 
        /// </summary>
        public static readonly string Exp_WriteExpLog = "写异常日志失败";
        /// <summary>
        /// 读异常日志失败
        /// </summary>
        public static readonly string Exp_ReadExpLog = "读异常日志失败";
       

        /// <summary>
        /// 不存在日志信息
        /// </summary>
        public static readonly string Exp_NotHaveLogs = "不存在日志信息";

        #endregion
    }
}
