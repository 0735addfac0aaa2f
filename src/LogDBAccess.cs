/*
 * Stores operation and exception log records in monthly log tables of one database and reads them
 * back, using user, role and log-type lookups from a second, system-settings database. Writing is
 * split into separate calls the caller sequences: an input check, a table-existence check, table
 * creation and the insert itself. Reading goes through SelectOperLog or SelectExpLog, which fill
 * the lookup caches in SelectInit, widen the query to all users for roles listed in
 * LogConfig.ReturnAllRole, build one SELECT per monthly table in GetLogSelectSql and map the
 * returned DataSet back into log objects. Each public method clears and then sets the
 * thread-static gsError, and callers read it through Error after a false or null result.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using EMSLog.ObjectsType;
using EMSLog.Common;

namespace EMSLog
{
    /// <summary>
    /// 数据库访问
    /// </summary>
    class LogDBAccess
    {
        #region 成员变量
        /// <summary>
        /// 日志数据库操作对象
        /// </summary>
        private DatabaseSQL goEMSAccessSQL;
        /// <summary>
        /// 系统管理数据库操作对象
        /// </summary>
        private DatabaseSQL goEMSSetSQL;
        /// <summary>
        /// SC_User表名
        /// </summary>
        private readonly string TN_SC_User = "SC_User";
        /// <summary>
        /// SC_User表中用户名字段名
        /// </summary>
        private readonly string CN_UserName = "UserName";
        /// <summary>
        /// SC_User表中用户ID字段名
        /// </summary>
        private readonly string CN_UserID = "UserID";
        /// <summary>
        /// SC_User表中是否删除字段名
        /// </summary>
        private readonly string CN_IsDelete = "IsDelete";


        /// <summary>
        /// LogType表名
        /// </summary>
        private readonly string TN_LogType = "LogType";
        /// <summary>
        /// LogType表中类型名称字段名
        /// </summary>
        private readonly string CN_TypeName = "TypeName";
        /// <summary>
        /// LogType表中类型ID字段名
        /// </summary>
        private readonly string CN_TypeID = "TypeID";


        /// <summary>
        /// SC_Role表名
        /// </summary>
        private readonly string TN_SC_Role = "SC_Role";
        /// <summary>
        /// SC_Role表中角色ID字段名
        /// </summary>
        private readonly string CN_RoleID = "RoleID";
        /// <summary>
        /// SC_Role表中角色名字段名字
        /// </summary>
        private readonly string CN_RoleName = "RoleName";

        /// <summary>
        /// 错误信息
        /// </summary>
        [ThreadStatic]
        private static string gsError;

        /// <summary>
        /// 缓存的系统为用户账号与姓名的Dictionary
        /// </summary>
        private Dictionary<string, string> goDictUserIDName = new Dictionary<string, string>();
        /// <summary>
        /// 缓存的用户账号与角色ID的Dictionary
        /// </summary>
        private Dictionary<string, string> goDictUserIDRoleID = new Dictionary<string, string>();
        /// <summary>
        /// 缓存的日志类型ID与名称的Dictionary
        /// </summary>
        private Dictionary<string, string> goDictTypeIDName = new Dictionary<string, string>();
        /// <summary>
        /// 缓存的角色ID与名称的Dictionary
        /// </summary>
        private Dictionary<string, string> goDictRoleIDName = new Dictionary<string, string>();
        #endregion

        /// <summary>
        /// 错误信息
        /// </summary>
        public string Error
        {
            // gsError is [ThreadStatic], so this returns the message left by the last call made on
            // the calling thread only; it is null on a thread that has not yet run any method that
            // sets it.
            get { return gsError; }
        }

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public LogDBAccess()
        {
            // Both connections come from the LogConfig singleton; the log tables live behind
            // EMSAccessStr and the SC_User, SC_Role and LogType lookups behind EMSSetStr.
            try
            {
                goEMSAccessSQL = new DatabaseSQL(LogConfig.Instance.EMSAccessStr);
                goEMSSetSQL = new DatabaseSQL(LogConfig.Instance.EMSSetStr);
            }
            catch (Exception e)
            {
                // Any construction failure is rethrown as a plain Exception with only the original
                // message appended, so callers see one exception type whichever DatabaseSQL
                // failed.
                throw new Exception("\r\n初始化数据库操作DatabaseSQL类失败：" + e.Message);
            }
        } 
        #endregion

        #region 检查日志输入（CheckOperLogInput、CheckExpLogInput）

        /// <summary>
        /// 检查操作日志输入
        /// </summary>
        /// <param name="oLogInfo">操作日志对象</param>
        /// <returns>正确True，错误False</returns>
        public bool CheckOperLogInput(OperLogInfo oLogInfo)
        {
            // Cleared first so a true result never leaves an earlier call's message visible
            // through Error.
            gsError = string.Empty;

            #region 检查必要属性值，并初始化其它属性值
            //主键不需要检查
            //服务器端创建，不需要检查
            if (oLogInfo.CreateTime.ToString().Equals(new DateTime().ToString()))
            {
                // The value is compared by its ToString text against default(DateTime), so only an
                // unset creation time (the DateTime minimum) is rejected; any other time passes.
                gsError = "LogDBAccess.CheckOperLogInfo:创建时间不能为0001-1-1 0:00:00";
                return false;
            }
            if (oLogInfo.TypeID == ELogType.None)
            {
                gsError = "LogDBAccess.CheckOperLogInfo:操作类型不能为none";
                return false;
            }
            if (oLogInfo.State == EOperLogState.None)
            {
                gsError = "LogDBAccess.CheckOperLogInfo:操作状态不能为none";
                return false;
            }
            // Only null is rejected for the string fields; an empty string passes and is stored as
            // an empty value in the not-null columns.
            if (oLogInfo.IP == null)
            {
                gsError = "LogDBAccess.CheckOperLogInfo::IP不能为空";
                return false;
            }
            if (oLogInfo.Machine == null)
            {
                gsError = "LogDBAccess.CheckOperLogInfo:机器名称不能为空";
                return false;
            }
            if (oLogInfo.SystemName == null)
            {
                gsError = "LogDBAccess.CheckOperLogInfo:系统名称不能为空";
                return false;
            }
            if (oLogInfo.ModuleName == null)
            {
                gsError = "LogDBAccess.CheckOperLogInfo:模块名称不能为空";
                return false;
            }
            if (oLogInfo.Desc == null)
            {
                // Desc is optional: null is replaced on the caller's own object, so the later
                // insert always writes a string rather than a missing value.
                oLogInfo.Desc = string.Empty;
            }
            #endregion
            return true;
        }

        /// <summary>
        /// 检查异常日志输入
        /// </summary>
        /// <param name="oLogInfo">异常日志对象</param>
        /// <returns>正确True，错误False</returns>
        public bool CheckExpLogInput(ExpLogInfo oLogInfo)
        {
            // Same pattern as CheckOperLogInput, but there is no State check and ExpInfo is
            // required because the exception table declares it not null.
            gsError = string.Empty;

            #region 检查必要属性值，并初始化其它属性值
            //主键不需要检查
            //服务器端创建，不需要检查
            if (oLogInfo.CreateTime.ToString().Equals(new DateTime().ToString()))
            {
                gsError = "LogDBAccess.CheckExpLogInfo:创建时间输入错误";
                return false;
            }
            if (oLogInfo.TypeID == ELogType.None)
            {
                gsError = "LogDBAccess.CheckExpLogInfo:操作类型不能为none";
                return false;
            }
            if (oLogInfo.IP == null)
            {
                gsError = "LogDBAccess.CheckExpLogInfo:IP不能为空";
                return false;
            }
            if (oLogInfo.Machine == null)
            {
                gsError = "LogDBAccess.CheckExpLogInfo:机器名称不能空";
                return false;
            }
            if (oLogInfo.SystemName == null)
            {
                gsError = "LogDBAccess.CheckExpLogInfo:系统名称不能为空";
                return false;
            }
            if (oLogInfo.ModuleName == null)
            {
                gsError = "LogDBAccess.CheckExpLogInfo:模块名称不能为空";
                return false;
            }
            if (oLogInfo.ExpInfo == null)
            {
                gsError = "LogDBAccess.CheckExpLogInfo:异常信息不能为空";
                return false;
            }
            if (oLogInfo.Desc == null)
            {
                oLogInfo.Desc = string.Empty;
            }
            #endregion
            // Reaching here means every required field is non-null and Desc has been normalised to
            // a string.
            return true;
        } 
        #endregion

        #region 日志表相关的操作（IsHaveTable、CreateOperLogTable、CreateExpLogTable、InsertOperLog、InsertExpLog）

        /// <summary>
        /// 是否有对应名称的日志表
        /// </summary>
        /// <param name="sTableName">表名</param>
        /// <returns>有返回True,否则返回False</returns>
        public bool IsHaveTable(string sTableName)
        {
            gsError = string.Empty;
            string sExecSql = string.Empty;

            try
            {
                // Existence is decided by the DC_IsHaveTable stored procedure; the name is
                // embedded as a quoted literal with single quotes doubled by EscapeSqlValue.
                sExecSql = string.Format("exec DC_IsHaveTable '{0}'", EscapeSqlValue(sTableName));
                object obj = this.goEMSAccessSQL.ExecuteSqlScalar(sExecSql);
                // The scalar is parsed from its text, so a null scalar or a non-numeric value
                // throws and is reported through the catch below as false.
                int iRet = int.Parse(obj.ToString());
                // Zero means the procedure reported no such table; any other integer counts as
                // present.
                if (iRet == 0)
                {
                    gsError = "日志表已经否存在";
                    return false;
                }
            }
            catch (Exception e)
            {
                gsError = "判断日志表是否存在错误（LogDBAccess.IsHaveTable方法）\r\n" + e.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// 创建操作日志
        /// </summary>
        /// <param name="sTableName">表名</param>
        /// <returns>成功True,失败False</returns>
        public bool CreateOperLogTable(string sTableName)
        {
            // Builds and runs a CREATE TABLE for one operation-log table; it does not check
            // existence first, so calling it for an existing table fails in the database and
            // returns false.
            gsError = string.Empty;
            string sSql = string.Empty;

            try
            {
                //构造语句
                sSql = sSql + "create table [" + sTableName + "](";
                // ID is an identity primary key, so inserts never supply it and
                // DataSetToOperLogInfos reads it back as an int.
                sSql = sSql + "[ID] int IDENTITY(1,1) primary key,";
                sSql = sSql + "[SystemName] varchar(50) not null,";
                sSql = sSql + "[ModuleName] varchar(50) not null,";
                sSql = sSql + "[UserID] int not null,";
                sSql = sSql + "[CreateTime] datetime not null,";
                // These literal column names must stay in step with the OperLogInfo.CN_* constants
                // that InsertOperLog and GetLogSelectSql use to address the same columns.
                sSql = sSql + "[IP] varchar(20) not null,";
                sSql = sSql + "[Machine] varchar(50) not null,";
                sSql = sSql + "[TypeID] int not null,";
                sSql = sSql + "[State] int not null,";
                // Desc is the only nullable column; the input checks still pass an empty string
                // rather than null.
                sSql = sSql + "[Desc] varchar(100))";

                //创建操作日志表
                goEMSAccessSQL.ExecuteSQL(sSql);
            }
            catch (Exception e)
            {
                gsError = "创建操作日志表错误（LogDBAccess.CreateOperLogTable方法）\r\n" + e.ToString();
                return false;
            }

            return true;

        }

        /// <summary>
        /// 创建异常日志表
        /// </summary>
        /// <param name="sTableName">表名</param>
        /// <returns>成功True，失败False</returns>
        public bool CreateExpLogTable(string sTableName)
        {
            // Same layout as the operation-log table except that State is replaced by ExpInfo.
            gsError = string.Empty;
            string sSql = string.Empty;

            try
            {
                //构造语句
                sSql = sSql + "create table [" + sTableName + "](";
                sSql = sSql + "[ID] int IDENTITY(1,1) primary key,";
                sSql = sSql + "[SystemName] varchar(50) not null,";
                sSql = sSql + "[ModuleName] varchar(50) not null,";
                sSql = sSql + "[UserID] int not null,";
                sSql = sSql + "[CreateTime] datetime not null,";
                sSql = sSql + "[IP] varchar(20) not null,";
                sSql = sSql + "[Machine] varchar(50) not null,";
                sSql = sSql + "[TypeID] int not null,";
                // varchar(max) lets exception text of any length fit, unlike the 100-character
                // Desc column.
                sSql = sSql + "[ExpInfo] varchar(max) not null,";
                sSql = sSql + "[Desc] varchar(100))";

                //创建异常日志表
                goEMSAccessSQL.ExecuteSQL(sSql);
            }
            catch (Exception e)
            {
                gsError = "创建异常日志表错误（LogDBAccess.CreateExpLogTable方法）\r\n" + e.ToString();
                return false;
            }

            return true;

        }

        /// <summary>
        /// 插入操作日志
        /// </summary>
        /// <param name="oLogInfo">操作日志对象</param>
        /// <param name="sTableName">表名</param>
        /// <returns>成功True,失败False</returns>
        public bool InsertOperLog(OperLogInfo oLogInfo, string sTableName)
        {
            // Builds one INSERT into the given monthly table; the caller is expected to have
            // validated the object and made sure the table exists.
            gsError = string.Empty;
            try
            {
                //拼接语句
                string sSql = "insert into [" + sTableName + "](";
                sSql = sSql + "[" + OperLogInfo.CN_UserID + "],";
                sSql = sSql + "[" + OperLogInfo.CN_CreateTime + "],";
                sSql = sSql + "[" + OperLogInfo.CN_TypeID + "],";
                sSql = sSql + "[" + OperLogInfo.CN_Desc + "],";
                sSql = sSql + "[" + OperLogInfo.CN_State + "],";
                sSql = sSql + "[" + OperLogInfo.CN_Machine + "],";
                sSql = sSql + "[" + OperLogInfo.CN_IP + "],";
                sSql = sSql + "[" + OperLogInfo.CN_SystemName + "],";
                sSql = sSql + "[" + OperLogInfo.CN_ModuleName + "])";
                // UserID and the two enums are written as bare numbers, so only the string and
                // date values need quoting.
                sSql = sSql + " values(" + oLogInfo.UserID;
                // CreateTime is written with DateTime.ToString() in the current culture and relies
                // on the database parsing that text back as a datetime.
                sSql = sSql + ",'" + oLogInfo.CreateTime.ToString() + "'";
                sSql = sSql + "," + ((int)(oLogInfo.TypeID)).ToString();
                // Each string value is passed through EscapeSqlValue, so a value such as O'Brien
                // is sent as 'O''Brien' and a null is sent as an empty string.
                sSql = sSql + ",'" + EscapeSqlValue(oLogInfo.Desc) + "'";
                sSql = sSql + "," + ((int)(oLogInfo.State)).ToString();
                sSql = sSql + ",'" + EscapeSqlValue(oLogInfo.Machine) + "'";
                sSql = sSql + ",'" + EscapeSqlValue(oLogInfo.IP) + "'";
                sSql = sSql + ",'" + EscapeSqlValue(oLogInfo.SystemName) + "'";
                sSql = sSql + ",'" + EscapeSqlValue(oLogInfo.ModuleName) + "')";
                //执行插入语句
                goEMSAccessSQL.ExecuteSQL(sSql);
            }
            catch (Exception e)
            {
                // e.ToString() keeps the stack trace and inner details in the message, unlike the
                // constructor's message-only wrapping.
                gsError = "添加操作日志错误（LogDBAccess.InsertOperLog方法）\r\n" + e.ToString();
                return false;
            }

            return true;
        }

        /// <summary>
        /// 插入异常日志
        /// </summary>
        /// <param name="oLogInfo">异常日志对象</param>
        /// <param name="sTableName">表名</param>
        /// <returns>成功True,失败False</returns>
        public bool InsertExpLog(ExpLogInfo oLogInfo, string sTableName)
        {
            // Mirrors InsertOperLog with ExpInfo in place of State; the column list and value list
            // must stay in the same order.
            gsError = string.Empty;
            try
            {
                //拼接语句
                string sSql = "insert into [" + sTableName + "](";
                sSql = sSql + "[" + ExpLogInfo.CN_UserID + "],";
                sSql = sSql + "[" + ExpLogInfo.CN_CreateTime + "],";
                sSql = sSql + "[" + ExpLogInfo.CN_TypeID + "],";
                sSql = sSql + "[" + ExpLogInfo.CN_Desc + "],";
                sSql = sSql + "[" + ExpLogInfo.CN_ExpInfo + "],";
                sSql = sSql + "[" + ExpLogInfo.CN_Machine + "],";
                sSql = sSql + "[" + ExpLogInfo.CN_IP + "],";
                sSql = sSql + "[" + ExpLogInfo.CN_SystemName + "],";
                sSql = sSql + "[" + ExpLogInfo.CN_ModuleName + "])";
                sSql = sSql + " values(" + oLogInfo.UserID;
                sSql = sSql + ",'" + oLogInfo.CreateTime.ToString() + "'";
                sSql = sSql + "," + ((int)(oLogInfo.TypeID)).ToString();
                sSql = sSql + ",'" + EscapeSqlValue(oLogInfo.Desc) + "'";
                sSql = sSql + ",'" + EscapeSqlValue(oLogInfo.ExpInfo) + "'";
                sSql = sSql + ",'" + EscapeSqlValue(oLogInfo.Machine) + "'";
                sSql = sSql + ",'" + EscapeSqlValue(oLogInfo.IP) + "'";
                sSql = sSql + ",'" + EscapeSqlValue(oLogInfo.SystemName) + "'";
                sSql = sSql + ",'" + EscapeSqlValue(oLogInfo.ModuleName) + "')";
                //执行插入语句
                goEMSAccessSQL.ExecuteSQL(sSql);
            }
            catch (Exception e)
            {
                gsError = "添加异常日志错误（LogDBAccess.InsertExpLog方法）\r\n" + e.ToString();
                return false;
            }

            return true;
        }
        #endregion

        #region 查询操作日志相关操作（SelectOperLog）

        /// <summary>
        /// 查询操作日志
        /// </summary>
        /// <param name="iUserID">操作员ID未null查询所有用户ID</param>
        /// <param name="iTypeID">日志类型</param>
        /// <param name="iState">操作日志状态</param>
        /// <param name="oDicsTimes">查询时间段Dic类型为开始时间Key，结束时间为Value</param>
        /// <returns>成功返回操作日志完整对象List,失败返回null</returns>
        public List<OperLogInfo> SelectOperLog(int iUserID, int iTypeID, int iState, Dictionary<DateTime, DateTime> oDicsTimes)
        {
            // Returns null on any failure with gsError set, and an empty list when no row survives
            // the filtering in DataSetToOperLogInfos.
            gsError = string.Empty;

            string sSql = string.Empty;
            List<OperLogInfo> oLogInfos = null;

            try
            {
                //初始化一些必要数据
                // Reads at once on the single service instance fill the caches one at a time.
                lock (goDictUserIDName)
                {
                    // SelectInit must run before CheckUserRole and the row conversion, because
                    // both read only the caches it fills.
                    SelectInit();
                }


                //检查操作员角色
                //如果有超级管理员权限就会查询全部数据
                if (CheckUserRole(iUserID.ToString()))
                {
                    // Zero disables the user filter: GetLogInfoSqlWhere adds a UserID condition
                    // only for values above zero, so a user whose role name is in ReturnAllRole
                    // sees every user's records.
                    iUserID = 0;
                }

                //通过查询条件和时间，动态构造sql语句的字符
                //注意选择对应月份的数据表
                sSql = GetLogSelectSql(iUserID, iTypeID, iState, oDicsTimes,OperLogInfo.TableName);

                // The built text may hold several semicolon-separated SELECTs, one per monthly
                // table, so the DataSet can carry several tables.
                DataSet oDataSet = goEMSAccessSQL.ExecuteQueryDataSet(sSql);
                oLogInfos = DataSetToOperLogInfos(oDataSet);

            }
            catch (Exception e)
            {
                gsError = "查询操作日志错误（LogDBAccess.SelectOperLog方法）\r\n" + e.ToString();
                return null;
            }
            return oLogInfos;
        }

        #endregion

        #region 查询异常日志相关操作（SelectExpLog）

        /// <summary>
        /// 查询异常日志
        /// </summary>
        /// <param name="iUserID">操作员ID未null查询所有用户ID</param>
        /// <param name="iTypeID">日志类型</param>
        /// <param name="oDicsTimes">查询时间段Dic类型为开始时间Key，结束时间为Value</param>
        /// <returns>成功返回操作日志对象List,失败返回null</returns>
        public List<ExpLogInfo> SelectExpLog(int iUserID, int iTypeID , Dictionary<DateTime, DateTime> oDicsTimes)
        {
            // Same flow as SelectOperLog, but exception logs have no state column.
            gsError = string.Empty;

            string sSql = string.Empty;
            List<ExpLogInfo> oLogInfos = null;

            try
            {
                //初始化一些必要数据
                // Reads at once on the single service instance fill the caches one at a time.
                lock (goDictUserIDName)
                {
                    SelectInit();
                }

                //检查操作员角色
                //如果有超级管理员权限就会查询全部数据
                if (CheckUserRole(iUserID.ToString()))
                {
                    iUserID = 0;
                }

                //通过查询条件和时间，动态构造sql语句的字符
                //注意选择对应月份的数据表
                sSql = GetLogSelectSql(iUserID, iTypeID, -1, oDicsTimes,ExpLogInfo.TableName);

                DataSet oDataSet = goEMSAccessSQL.ExecuteQueryDataSet(sSql);
                // DataSetToExpLogInfos returns null instead of throwing on a conversion error, so
                // a null result can reach the caller here with gsError already set by that method.
                oLogInfos = DataSetToExpLogInfos(oDataSet);

            }
            catch (Exception e)
            {
                gsError = "查询异常日志错误（LogDBAccess.SelectExpLog方法）\r\n" + e.ToString();
                return null;
            }
            return oLogInfos;
        }
        #endregion

        #region 公用方法

        /// <summary>
        /// 转义SQL字符串值中的单引号
        /// </summary>
        /// <param name="sValue">字符串值</param>
        /// <returns>转义后的字符串，null返回空字符串</returns>
        private static string EscapeSqlValue(string sValue)
        {
            // Null becomes an empty string so the insert code can always wrap the result in
            // quotes.
            if (sValue == null)
            {
                return string.Empty;
            }
            // Doubling each single quote keeps a quote inside the value from ending the SQL string
            // literal.
            return sValue.Replace("'", "''");
        }

        /// <summary>
        /// 初始化查询所需要的数据并缓存
        /// </summary>
        private void SelectInit()
        {
            // Each cache is loaded only while it is empty, so after the first successful call the
            // lookups are served from memory and changes in the settings database are not re-read
            // by this code.
            string sSqlGetUserName = string.Empty;
            string sSqlGetLogType = string.Empty;
            string sSqlGetRoleName = string.Empty;

            // The two user caches are filled from the same rows, so if either is empty both are
            // cleared and reloaded together to keep their keys identical.
            if (goDictUserIDName.Count == 0 || goDictUserIDRoleID.Count == 0)
            {
                try
                {
                    goDictUserIDName.Clear();
                    goDictUserIDRoleID.Clear();
                    //获取所有用户账号与姓名信息
                    sSqlGetUserName = " select " + CN_UserID + "," + CN_UserName + "," + CN_RoleID + " from " + TN_SC_User;
                    // Only users with IsDelete=0 are cached, so records of deleted users are later
                    // dropped by the row filter in the DataSetTo methods.
                    sSqlGetUserName += " where " + CN_IsDelete + "=0";
                    DataTable oTable = this.goEMSSetSQL.ExecuteQueryDataTable(sSqlGetUserName);
                    foreach (DataRow row in oTable.Rows)
                    {
                        // Keys are the UserID values as text, matching how CheckUserRole and the
                        // row filter look users up with ToString().
                        goDictUserIDName.Add(row[0].ToString(), row[1].ToString());
                        // Add throws on a repeated UserID; the catch then wraps it, leaving the
                        // caches partly filled, and the next call refills them from scratch
                        // because the clear runs first.
                        goDictUserIDRoleID.Add(row[0].ToString(), row[2].ToString());
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("\r\n获取用户信息失败" + e.Message);
                }
            }

            if (goDictTypeIDName.Count == 0)
            {
                try
                {
                    goDictTypeIDName.Clear();
                    //获取日志类型与名称的信息
                    sSqlGetLogType = " select " + CN_TypeID + "," + CN_TypeName + " from " + TN_LogType;
                    // Log types are cached by TypeID text; rows whose TypeID is not in this table
                    // are left out of query results.
                    DataTable oTable = this.goEMSSetSQL.ExecuteQueryDataTable(sSqlGetLogType);
                    foreach (DataRow row in oTable.Rows)
                    {
                        goDictTypeIDName.Add(row[0].ToString(), row[1].ToString());
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("\r\n获取日志类型信息失败" + e.Message);
                }
            }

            if (goDictRoleIDName.Count == 0)
            {
                try
                {
                    goDictRoleIDName.Clear();
                    //获取权限ID与名称的信息
                    sSqlGetRoleName = " select " + CN_RoleID + "," + CN_RoleName + " from " + TN_SC_Role;
                    // Role IDs map to role names because ReturnAllRole is matched by name, not by
                    // ID.
                    DataTable oTable = this.goEMSSetSQL.ExecuteQueryDataTable(sSqlGetRoleName);
                    foreach (DataRow row in oTable.Rows)
                    {
                        goDictRoleIDName.Add(row[0].ToString(), row[1].ToString());
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("\r\n获取权限信息失败" + e.Message);
                }
            }

        }

        /// <summary>
        /// 检查用户权限
        /// </summary>
        /// <param name="sUserID">用户账号</param>
        /// <returns>如果是超级管理员返回Ture,否则返回False</returns>
        private bool CheckUserRole(string sUserID)
        {
            // Walks UserID to RoleID to role name; a user, role or name missing at any step
            // returns false, which keeps the caller's own UserID filter.
            if (goDictUserIDRoleID.ContainsKey(sUserID))
            {
                string sRoleID = goDictUserIDRoleID[sUserID];
                if (goDictRoleIDName.ContainsKey(sRoleID))
                {
                    string sRoleName = goDictRoleIDName[sRoleID];
                    // For example, if user 7 has RoleID 2 and role 2's name is in
                    // LogConfig.Instance.ReturnAllRole, this returns true and the query covers all
                    // users.
                    if (LogConfig.Instance.ReturnAllRole.Contains(sRoleName))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 根据查询条件和时间拼接查询语句
        /// </summary>
        /// <param name="iUserID">操作员ID</param>
        /// <param name="iTypeID">日志类型ID</param>
        /// <param name="iState">操作日志状态</param>
        /// <param name="oDicsTimes">查询时间Dic</param>
        /// <param name="sLogTableName">日志表名</param>
        /// <returns>返回查询语句</returns>
        private string GetLogSelectSql(int iUserID, int iTypeID, int iState, Dictionary<DateTime, DateTime> oDicsTimes, string sLogTableName)
        {
            // Returns an empty string when a time range is given but no matching monthly table
            // exists, since nothing is appended in that case.
            string sSql = string.Empty;

            //单条查询语句的前半截
            string sSelect = " select {0}.[{1}]";
            sSelect += ",{0}.[{2}]";
            sSelect += ",{0}.[{3}]";
            sSelect += ",{0}.[{4}]";
            sSelect += ",{0}.[{5}]";
            sSelect += ",{0}.[{6}]";
            sSelect += ",{0}.[{7}]";
            sSelect += ",{0}.[{8}]";
            sSelect += ",{0}.[{9}]";
            sSelect += ",{0}.[{10}]";
            sSelect += " from [{0}] {0}";

            //单条查询语句的后半截
            string sSqlWhere = string.Empty;
            string sOrderBy = string.Empty;
            string sTimeCol = string.Empty;
            string sTableName = string.Empty;
            DateTime oEndTime = new DateTime();

            try
            {
                // The base name picks which column set fills the template; a name equal to neither
                // leaves sSelect unformatted and sTimeCol empty.
                if (sLogTableName.Equals(OperLogInfo.TableName))
                {
                    sSelect = string.Format(sSelect, "{0}"
                        , OperLogInfo.CN_ID
                        , OperLogInfo.CN_SystemName
                        , OperLogInfo.CN_ModuleName
                        , OperLogInfo.CN_UserID
                        , OperLogInfo.CN_CreateTime
                        , OperLogInfo.CN_IP
                        , OperLogInfo.CN_Machine
                        , OperLogInfo.CN_TypeID
                        , OperLogInfo.CN_State
                        , OperLogInfo.CN_Desc);
                    // sTimeCol is the column both the date range and the ordering use.
                    sTimeCol = OperLogInfo.CN_CreateTime;
                }
                if (sLogTableName.Equals(ExpLogInfo.TableName))
                {
                    // Exception logs have ExpInfo in the ninth column slot where operation logs
                    // have State, so the result columns differ between the two kinds.
                    sSelect = string.Format(sSelect, "{0}"
                        , ExpLogInfo.CN_ID
                        , ExpLogInfo.CN_SystemName
                        , ExpLogInfo.CN_ModuleName
                        , ExpLogInfo.CN_UserID
                        , ExpLogInfo.CN_CreateTime
                        , ExpLogInfo.CN_IP
                        , ExpLogInfo.CN_Machine
                        , ExpLogInfo.CN_TypeID
                        , ExpLogInfo.CN_ExpInfo
                        , ExpLogInfo.CN_Desc);
                    sTimeCol = ExpLogInfo.CN_CreateTime;
                }

                //开始拼接（拼接查询语句）
                if (oDicsTimes != null && oDicsTimes.Count > 0)
                {//时间Dic非空

                    foreach (DateTime oKey in oDicsTimes.Keys)
                    {//根据时间拼接查询语句           
                        // Each pair is read as start time (key) and end time (value); the monthly
                        // table is chosen from the start time only, so one pair reads a single
                        // month's table.
                        oEndTime = oDicsTimes[oKey];
                        sTableName = PluginTools.GetMonthLogTable(sLogTableName, oKey);
                        // Months without a table are skipped silently instead of failing the whole
                        // query.
                        if (IsHaveTable(sTableName))
                        {//日志表名正确
                            //拼接select语句
                            sSql = sSql + string.Format(sSelect, sTableName);//第一次使用Format用于构造TableName
                            //拼接where语句前半部分
                            sSqlWhere = GetLogInfoSqlWhere(iUserID, iTypeID, iState, sTableName);//无Wehere非空
                            //拼接where语句，日期部分
                            sSqlWhere = sSqlWhere + string.Format(" {0}.[{1}]>='{2}' and {0}.[{1}]<='{3}' "
                                , sTableName
                                , sTimeCol
                                , oKey.ToString("yyyy-MM-dd 00:00:00")
                                , oEndTime.ToString("yyyy-MM-dd 23:59:59"));
                            //拼接where语句，顺序部分
                            sOrderBy = " order by [" + sTimeCol + "] " + LogConfig.Instance.ReturnOrder;
                            sSql = sSql + " where " + sSqlWhere + sOrderBy + ";";
                        }
                    }

                }
                else
                {//时间Dic为空

                    //取得当月日志表
                    sTableName = PluginTools.GetMonthLogTable(sLogTableName, DateTime.Now);
                    //拼接select语句
                    sSql = string.Format(sSelect, sTableName);//Format用于构造TableName
                    //拼接where语句
                    sSqlWhere = GetLogInfoSqlWhere(iUserID, iTypeID, iState, sTableName);//无Wehere非空
                    // Unlike the ranged branch, this ORDER BY names the time column without
                    // brackets.
                    sOrderBy = " order by " + sTimeCol + " " + LogConfig.Instance.ReturnOrder;
                    // With no user, type or state filter the statement has no WHERE clause at all.
                    if (string.IsNullOrEmpty(sSqlWhere))
                    {
                        sSql = sSql + sOrderBy + ";";
                    }
                    else
                    {
                        // Drops the trailing " and " (5 characters) left by GetLogInfoSqlWhere, so
                        // " T.[UserID]=7 and " becomes " T.[UserID]=7".
                        sSql = sSql + " where " + sSqlWhere.Substring(0, sSqlWhere.Length - 5) + sOrderBy + ";";
                    }
                }
            }
            catch (Exception e)
            {
                gsError = "获取查询语句错误（LogDBAccess.SelectOperLog方法）\r\n" + e.ToString();
                // Rethrown so that the Select method's catch replaces gsError and returns null.
                throw new Exception(gsError);
            }
            return sSql;
        }

        /// <summary>
        /// 拼接查询SQL语句中的Where查询条件部分
        /// 查询条件包括操作员ID，操作员类型，操作员状态；
        /// </summary>
        /// <param name="iUserID">操作员ID</param>
        /// <param name="iTypeID">操作类型ID</param>
        /// <param name="iState">操作状态</param>
        /// <param name="sTableName">表名称</param>
        /// <returns>查询SQL语句中Where部分</returns>
        private string GetLogInfoSqlWhere(int iUserID
            , int iTypeID
            , int iState
            , string sTableName)
        {
            // Conditions are added only for values above zero, so 0 or negative means no filter on
            // that field; each condition ends with " and " for the caller to join or trim.
            string sSqlWhere = string.Empty;

            try
            {
                if (iUserID > 0)
                {
                    // {0} is the table name and {1}, {2}, {3} the user, type and state columns,
                    // filled by the Format that matches the table kind below.
                    sSqlWhere = sSqlWhere + " {0}.[{1}]=" + iUserID.ToString() + " and ";
                }
                if (iTypeID > 0)
                {
                    sSqlWhere = sSqlWhere + " {0}.[{2}]=" + iTypeID.ToString() + " and ";
                }
                // The table kind is chosen by whether the monthly name contains the base table
                // name, since the name passed here already includes the month.
                if (sTableName.Contains(OperLogInfo.TableName))
                {//操作日志表
                    if (iState > 0)
                    {
                        // A state condition is only possible for operation tables; the exception
                        // branch has no {3} argument to fill.
                        sSqlWhere = sSqlWhere + " {0}.[{3}]=" + iState.ToString() + " and ";
                    }
                    sSqlWhere = string.Format(sSqlWhere, sTableName
                            , OperLogInfo.CN_UserID
                            , OperLogInfo.CN_TypeID
                            , OperLogInfo.CN_State);
                }
                if (sTableName.Contains(ExpLogInfo.TableName))
                {//异常日志表
                    // Format is applied once here; on an empty string it returns the empty string,
                    // which GetLogSelectSql treats as no filter.
                    sSqlWhere = string.Format(sSqlWhere, sTableName
                        , ExpLogInfo.CN_UserID
                        , ExpLogInfo.CN_TypeID);
                }
            }
            catch (Exception e)
            {
                gsError = "获取查询语句Where子语句错误（LogDBAccess.GetLogInfoSqlWhere方法）\r\n" + e.ToString();
                throw new Exception(gsError);
            }
            return sSqlWhere;
        }

        /// <summary>
        /// 将日志查询语句返回的DataSet类转成日志对象集合
        /// </summary>
        /// <param name="oDataSet">DataSet类</param>
        /// <returns>成功返回List首地址,失败抛出异常</returns>
        private List<OperLogInfo> DataSetToOperLogInfos(DataSet oDataSet)
        {
            List<OperLogInfo> oLogInfos;
            OperLogInfo oLogTmp;


            try
            {

                //根据DataSet对象获取操作日志对象List集合
                //操作日志一行记录对应一个操作日志对象

                oLogInfos = new List<OperLogInfo>();
                // The List is created before the loops, so a DataSet with no tables or no rows
                // gives an empty list, not null.
                oLogTmp = null;
                //进行多表查询时得到DataSet类实例中包含多个Table，
                //每个Table对应的查询SQL语句，所以应执行两次循环
                foreach (DataTable curTable in oDataSet.Tables)
                {
                    //每个表
                    foreach (DataRow curRow in curTable.Rows)
                    {
                        //添加行记录
                        if (goDictUserIDName.ContainsKey(curRow[CN_UserID].ToString())
                            && goDictTypeIDName.ContainsKey(curRow[CN_TypeID].ToString()))
                        {
                            oLogTmp = new OperLogInfo();
                            // The direct (int) and (DateTime) casts assume the column types
                            // created by CreateOperLogTable; any other stored type throws and is
                            // rethrown by the catch.
                            oLogTmp.ID = (int)curRow[OperLogInfo.CN_ID];
                            oLogTmp.SystemName = curRow[OperLogInfo.CN_SystemName].ToString();
                            oLogTmp.ModuleName = curRow[OperLogInfo.CN_ModuleName].ToString();
                            oLogTmp.UserID = (int)curRow[OperLogInfo.CN_UserID];
                            oLogTmp.CreateTime = (DateTime)curRow[OperLogInfo.CN_CreateTime];
                            oLogTmp.IP = curRow[OperLogInfo.CN_IP].ToString();
                            oLogTmp.Machine = curRow[OperLogInfo.CN_Machine].ToString();
                            oLogTmp.TypeID = (ELogType)((int)curRow[OperLogInfo.CN_TypeID]);
                            oLogTmp.State = (EOperLogState)((int)curRow[OperLogInfo.CN_State]);
                            oLogTmp.Desc = curRow[OperLogInfo.CN_Desc].ToString();
                            // UserName and TypeName are not stored in the log table; they are
                            // resolved here from the caches filled by SelectInit.
                            oLogTmp.UserName = goDictUserIDName[curRow[CN_UserID].ToString()];
                            oLogTmp.TypeName = goDictTypeIDName[curRow[CN_TypeID].ToString()];
                            // StateName comes from the EnumDescription attribute on EOperLogState,
                            // such as the text given for Succeed.
                            oLogTmp.StateName = EnumHelper.GetDescription(oLogTmp.State);
                            oLogInfos.Add(oLogTmp);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                gsError = "转换查询结果为操作日志集合错误（LogDBAccess.DataSetToOperLogInfos方法）\r\n" + e.ToString();
                // Unlike DataSetToExpLogInfos, this rethrows, so SelectOperLog's catch overwrites
                // gsError with its own message and returns null.
                throw new Exception(gsError);
            }
            return oLogInfos;
        }

        /// <summary>
        /// 将日志查询语句返回的DataSet类转成异常日志对象集合
        /// </summary>
        /// <param name="oDataSet">DataSet类</param>
        /// <returns>成功返回List首地址,失败返回null</returns>
        private List<ExpLogInfo> DataSetToExpLogInfos(DataSet oDataSet)
        {
            List<ExpLogInfo> oLogInfos;
            ExpLogInfo oLogTmp;

            try
            {
                //根据DataSet对象获取异常日志对象List集合
                //异常日志一行记录对应一个异常日志对象

                oLogInfos = new List<ExpLogInfo>();
                oLogTmp = null;
                //进行多表查询时得到DataSet类实例中包含多个Table，
                //每个Table对应的查询SQL语句，所以应执行两次循环
                foreach (DataTable curTable in oDataSet.Tables)
                {
                    //每个表
                    foreach (DataRow curRow in curTable.Rows)
                    {
                        //添加行记录
                        if (goDictUserIDName.ContainsKey(curRow[CN_UserID].ToString())
                            && goDictTypeIDName.ContainsKey(curRow[CN_TypeID].ToString()))
                        {
                            // Same mapping as DataSetToOperLogInfos, with ExpInfo read instead of
                            // State and no state name.
                            oLogTmp = new ExpLogInfo();
                            oLogTmp.ID = (int)curRow[ExpLogInfo.CN_ID];
                            oLogTmp.SystemName = curRow[ExpLogInfo.CN_SystemName].ToString();
                            oLogTmp.ModuleName = curRow[ExpLogInfo.CN_ModuleName].ToString();
                            oLogTmp.UserID = (int)curRow[ExpLogInfo.CN_UserID];
                            oLogTmp.CreateTime = (DateTime)curRow[ExpLogInfo.CN_CreateTime];
                            oLogTmp.IP = curRow[ExpLogInfo.CN_IP].ToString();
                            oLogTmp.Machine = curRow[ExpLogInfo.CN_Machine].ToString();
                            oLogTmp.TypeID = (ELogType)((int)curRow[ExpLogInfo.CN_TypeID]);
                            oLogTmp.ExpInfo = curRow[ExpLogInfo.CN_ExpInfo].ToString();
                            oLogTmp.Desc = curRow[ExpLogInfo.CN_Desc].ToString();
                            oLogTmp.UserName = goDictUserIDName[curRow[CN_UserID].ToString()];
                            oLogTmp.TypeName = goDictTypeIDName[curRow[CN_TypeID].ToString()];
                            oLogInfos.Add(oLogTmp);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                gsError = "转换查询结果为异常日志集合错误（LogDBAccess.DataSetToExpLogInfos方法）\r\n" + e.ToString();
                // Returning null here instead of throwing means SelectExpLog passes the null on as
                // its own result and keeps this method's message in gsError.
                return null;
            }

            return oLogInfos;
        } 
        #endregion
    }
}
