namespace EMSLog.Common
{
    /// <summary>
    /// 数据库连接结构
    /// </summary>
    public class DCDatabase
    {
        /// <summary>
        /// 服务标记
        /// </summary>
        public string Server;

        /// <summary>
        /// 数据库
        /// </summary>
        public string Database;

        /// <summary>
        /// 数库账号
        /// </summary>
        public string UserID;

        /// <summary>
        /// 数据库密码
        /// </summary>
        public string Password;
    }
}
