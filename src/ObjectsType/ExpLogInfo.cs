/*
 * Carries one exception-log record between the service and its clients as a WCF data contract,
 * with static properties that name the base table and its columns. Only the instance properties
 * marked DataMember are serialized; the static name properties are not part of the contract. The
 * record is written to the table named ExceptionLog followed by the yyyyMM of its CreateTime.
 */
using EMSLog.Common;
using System;
using System.Runtime.Serialization;
namespace EMSLog.ObjectsType
{
    /// <summary>
    /// 异常日志信息
    /// </summary>
    [DataContract]
    public class ExpLogInfo
    {
        #region 私有字段

        private int _iD = 0;
        private string _systemName = String.Empty;
        private string _moduleName = String.Empty;
        private int _userID = 0;
        /// <summary>
        /// Field initializers run only for objects built with new. DataContractSerializer does not
        /// call constructors, so a received record that omits CreateTime holds default(DateTime),
        /// not the time it was received.
        /// </summary>
        private DateTime _createTime = DateTime.Now;
        private string _iP = String.Empty;
        private string _machine = String.Empty;
        /// <summary>
        /// An unset type is None, which CheckExpLogInput refuses.
        /// </summary>
        private ELogType _typeID = ELogType.None;
        private string _expInfo = String.Empty;
        private string _desc = String.Empty;

        /// <summary>
        /// UserName and TypeName have no column-name property below, so they are not among the
        /// listed columns of the table.
        /// </summary>
        private string _userName = String.Empty;
        private string _typeName = String.Empty;

        #endregion

        /// <summary>
        /// 表名
        /// </summary>
        public static string TableName
        {
            // This is only the base name; the monthly table name adds yyyyMM, as in
            // ExceptionLog201203.
            get { return "ExceptionLog"; }
        }
        /// <summary>
        /// Column_ID
        /// </summary>
        public static string CN_ID
        {
            // Each CN_ property returns a fixed column name of the monthly tables, so renaming a
            // column means changing the matching property.
            get { return "ID"; }
        }
        /// <summary>
        /// Column_SystemName
        /// </summary>
        public static string CN_SystemName
        {
            get { return "SystemName"; }
        }
        /// <summary>
        /// Column_ModuleName
        /// </summary>
        public static string CN_ModuleName
        {
            get { return "ModuleName"; }
        }
        /// <summary>
        /// Column_UserID
        /// </summary>
        public static string CN_UserID
        {
            get { return "UserID"; }
        }
        /// <summary>
        /// Column_CreateTime
        /// </summary>
        public static string CN_CreateTime
        {
            get { return "CreateTime"; }
        }
        /// <summary>
        /// Column_IP
        /// </summary>
        public static string CN_IP
        {
            get { return "IP"; }
        }
        /// <summary>
        /// Column_Machine
        /// </summary>
        public static string CN_Machine
        {
            get { return "Machine"; }
        }
        /// <summary>
        /// Column_TypeID
        /// </summary>
        public static string CN_TypeID
        {
            get { return "TypeID"; }
        }
        /// <summary>
        /// Column_ExpInfo
        /// </summary>
        public static string CN_ExpInfo
        {
            get { return "ExpInfo"; }
        }
        /// <summary>
        /// Column_Desc
        /// </summary>
        public static string CN_Desc
        {
            // Desc is a reserved word in T-SQL, so SQL that names this column has to delimit it,
            // as in [Desc].
            get { return "Desc"; }
        }





        #region "get set属性"
        /// <summary>
        /// 记录ID，主键，本表是自动增长列
        /// </summary>
        [DataMember]
        public int ID
        {
            get { return this._iD; }
            set { this._iD = value; }
        }

        /// <summary>
        /// 系统名称
        /// </summary>
        [DataMember]
        public string SystemName
        {
            get { return this._systemName; }
            set { this._systemName = value; }
        }

        /// <summary>
        /// 模块名称
        /// </summary>
        [DataMember]
        public string ModuleName
        {
            get { return this._moduleName; }
            set { this._moduleName = value; }
        }

        /// <summary>
        /// 记录添加日志的用户ID
        /// </summary>
        [DataMember]
        public int UserID
        {
            get { return this._userID; }
            set { this._userID = value; }
        }

        /// <summary>
        /// 记录添加日志的时间
        /// </summary>
        [DataMember]
        public DateTime CreateTime
        {
            // CreateTime decides which monthly table the record is inserted into.
            get { return this._createTime; }
            set { this._createTime = value; }
        }

        /// <summary>
        /// 客户端机器的IP地址
        /// </summary>
        [DataMember]
        public string IP
        {
            get { return this._iP; }
            set { this._iP = value; }
        }

        /// <summary>
        /// 客户端计算机名称
        /// </summary>
        [DataMember]
        public string Machine
        {
            get { return this._machine; }
            set { this._machine = value; }
        }

        /// <summary>
        /// 日志类型ID
        /// </summary>
        [DataMember]
        public ELogType TypeID
        {
            // The read methods take the same ELogType and pass it to the database layer as its
            // integer code.
            get { return this._typeID; }
            set { this._typeID = value; }
        }
        /// <summary>
        /// 异常信息内容
        /// </summary>
        [DataMember]
        public string ExpInfo
        {
            get { return this._expInfo; }
            set { this._expInfo = value; }
        }

        /// <summary>
        /// 描述
        /// </summary>
        [DataMember]
        public string Desc
        {
            get { return this._desc; }
            set { this._desc = value; }
        }
       
        /// <summary>
        /// 用户名称
        /// </summary>
        [DataMember]
        public string UserName
        {
            get { return this._userName; }
            set { this._userName = value; }
        }

        /// <summary>
        /// 用户类型名称
        /// </summary>
        [DataMember]
        public string TypeName
        {
            get { return this._typeName; }
            set { this._typeName = value; }
        }

        #endregion


        
    }

}
