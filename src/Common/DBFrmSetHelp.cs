using System;

namespace EMSLog.Common
{
    public class DBFrmSetHelp
    {
        #region 静态连接字符串属性名

        static readonly string Server = "server";
        static readonly string Database = "database";
        static readonly string UserID = "user id";
        static readonly string Password = "password";


        #endregion

        /// <summary>
        /// 将数据库连接字符串，转换为数据库连接结构对象
        /// </summary>
        /// <param name="strDBConnStr">数据库连接字符串</param>
        /// <returns>数据库连接结构</returns>
        public static DCDatabase ConnStrToDCDatabase(string strDBConnStr)
        {
            DCDatabase oDCDatabase = new DCDatabase() ;

            // Each value is picked by its position after splitting, so this parse works only for
            // strings in exactly the order server, database, user id, password, as written by
            // DCDatabaseToConnStr. Empty entries are kept, so an empty value keeps its position.
            oDCDatabase.Server = strDBConnStr.Split(new string[] { Server + "=", ";" }, StringSplitOptions.None)[1];
            oDCDatabase.Database = strDBConnStr.Split(new string[] { Database + "=", ";" }, StringSplitOptions.None)[2];


            oDCDatabase.UserID = strDBConnStr.Split(new string[] { UserID + "=", ";" }, StringSplitOptions.None)[3];
            // Keys are matched case-sensitively and without spaces around "=".
            oDCDatabase.Password = strDBConnStr.Split(new string[] { Password + "=", ";" }, StringSplitOptions.None)[4];
            return oDCDatabase;
        }

        /// <summary>
        /// 将数据库连接结构对象转换为数据库连接连接字符串
        /// </summary>
        /// <param name="oDCDatabase">数据库连接结构对象</param>
        /// <returns>数据库连接字符串</returns>
        public static string DCDatabaseToConnStr(DCDatabase oDCDatabase)
        {
            string strDBConnStr = String.Empty;

            strDBConnStr = Server + "=" + oDCDatabase.Server + ";";
            strDBConnStr += Database + "=" + oDCDatabase.Database + ";";
            strDBConnStr += UserID + "=" + oDCDatabase.UserID + ";";
            // No trailing ";" follows the password; ConnStrToDCDatabase reads the values at the
            // Split positions 1 to 4.
            strDBConnStr += Password + "=" + oDCDatabase.Password;

            return strDBConnStr;
        }
    }
}
