/*
 * Reads and writes settings stored as add entries with key and value attributes under
 * configuration/appSettings in EMSLog.dll.config, in the application's startup folder. One
 * instance is created on first use of Instance. Its constructor loads the whole file into an
 * XmlDocument, and all later reads and writes go through that document, so later changes made to
 * the file by other means are not seen. Typed properties turn the stored text into a boolean, a
 * year, an order word or a role list, and fall back to fixed defaults when the text is missing or
 * unreadable. The two connection-string properties report failures as exceptions and save the file
 * on every set.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Generic;

namespace EMSLog.Common
{
    /// <summary>
    /// 日志处理配置文件信息。
    /// </summary>
    public class LogConfig
    {
        #region 属性变量

        /// <summary>
        /// Holds the single instance returned by Instance; the constructor is private, so Instance
        /// is the only way to get one.
        /// </summary>
        private static  LogConfig goLogConfig ;

        private XmlDocument goXmlDoc;

        /// <summary>
        /// 获取一个实例
        /// </summary>
        public static LogConfig Instance
        {
            get
            {
                if (goLogConfig == null)
                {
                    // If loading the file throws here, the field stays null and the next access
                    // tries again.
                    goLogConfig = new LogConfig();
                }

                return goLogConfig;
            }
        }

        #endregion

         #region 静态配置文件名称设置

        /// <summary>
        /// Application.StartupPath is the folder of the executable that started the process, so the
        /// file is looked for there, not next to the library.
        /// </summary>
        readonly string EMSLogDllConfig = Application.StartupPath + "\\EMSLog.dll.config";
        readonly string Configuration = "configuration";
        readonly string appSettings = "appSettings";
        readonly string key = "key";
        readonly string value = "value";
        /// <summary>
        /// Setting keys; each must match a key attribute exactly, because GetValue compares them
        /// case-sensitively.
        /// </summary>
        readonly string EMSAccessDB = "dbEMSAccess";
        readonly string EMSSetDB = "dbEMSSet";
        readonly string DEFAULTSTARTYEAR = "defaultStartYear";
        readonly string ISRETURNALL = "isReturnAll";
        readonly string RETURNORDER = "returnOrder";

        readonly string RETURNALLROLE = "returnAllRole";

        #endregion

        #region 属性设置

        /// <summary>
        /// EMSAccess数据库连接
        /// </summary>
        public string EMSAccessStr
        {
            get
            {
                try
                {
                    // An absent key yields an empty string rather than an exception.
                    return goLogConfig.GetValue(EMSAccessDB);
                }
                catch (Exception ex)
                {
                    throw new Exception("获取EMSAccessDB数据库配置失败：" + ex.Message);
                }
            }
            set
            {
                try
                {
                    // Writes the value and saves the file immediately.
                    goLogConfig.SetValue(EMSAccessDB, value);
                }
                catch (Exception ex)
                {
                    throw new Exception("设置EMSAccessDB数据库配置失败：" + ex.Message);
                }
            }
        }

        /// <summary>
        /// EMSSet数据库连接
        /// </summary>
        public string EMSSetStr
        {
            get
            {
                try
                {
                    return goLogConfig.GetValue(EMSSetDB);
                }
                catch (Exception ex)
                {
                    throw new Exception("获取EMSSetDB数据库配置失败：" + ex.Message);
                }
            }
            set
            {
                try
                {
                    goLogConfig.SetValue(EMSSetDB, value);
                }
                catch (Exception ex)
                {
                    throw new Exception("设置EMSSetDB数据库配置失败：" + ex.Message);
                }
            }
        }

        /// <summary>
        /// 默认读取全部角色权限
        /// </summary>
        public bool IsReturnAll
        {
            get
            {
                try
                {
                    // Convert.ToBoolean accepts True or False in any letter case. An absent key
                    // gives an empty string, which throws, so the default true is returned.
                    return Convert.ToBoolean(goLogConfig.GetValue(ISRETURNALL));
                }
                catch
                {

                }

                return true;
            }
        }

        /// <summary>
        /// 默认读取日志的启始年
        /// </summary>
        public int DefaultStartYear
        {
            get
            {
                try
                {
                    // A missing or non-numeric value throws here. For example, "2015" gives 2015,
                    // while an empty value gives 2011.
                    return Convert.ToInt32(goLogConfig.GetValue(DEFAULTSTARTYEAR));
                }
                catch
                {

                }

                return 2011;
            }
        }

        /// <summary>
        /// 按时间倒叙 desc 按时间正序asc
        /// </summary>
        public string ReturnOrder
        {
            get
            {
                try
                {
                    string s = goLogConfig.GetValue(RETURNORDER);

                    // The comparison is case-sensitive: "DESC" or " desc" is rejected, and the
                    // default desc is used.
                    if (s == "desc" || s == "asc")
                    {
                        return s;
                    }
                }
                catch
                {

                }

                return "desc";
            }
        }

        /// <summary>
        /// 获取允许读取全部日志角色的集合
        /// </summary>
        public List<string> ReturnAllRole
        {
            get
            {

                List<string> oAllRole = new List<string>();

                try
                {
                    string s = goLogConfig.GetValue(RETURNALLROLE);

                    // Items are split on commas and empty items are dropped, but spaces are kept,
                    // so "admin, audit" gives "admin" and " audit".
                    string[] oRoles = s.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    if (oRoles.Length > 0)
                    {
                        foreach (string sRole in oRoles)
                        {
                            oAllRole.Add(sRole);
                        }
                    }

                }
                catch
                {

                }

                // Any failure leaves the list empty rather than null.
                return oAllRole;
            }
        }

        #endregion

        #region 初始化处理

        /// <summary>
        /// 私有构造函数
        /// </summary>
        private LogConfig()
        {
            LoadDllConfig();

        }

        /// <summary>
        /// 加载配置文件
        /// </summary>
        private void LoadDllConfig()
        {
            try
            {
                goXmlDoc = new XmlDocument();
                // A missing or malformed file makes Load throw; the message is wrapped so the
                // failure surfaces from Instance.
                goXmlDoc.Load(EMSLogDllConfig);
            }
            catch (Exception ex)
            {
                throw new Exception("加载EMSLogService类库配置文件失败：" + ex.Message);
            }
        }

        #endregion

        #region configuration文件读取配置信息
        /// <summary>
        /// 获得一个键对应的值(configuration/appSettings)
        /// </summary>
        /// <param name="strKey">键</param>
        /// <returns>值</returns>
        private string GetValue(string strKey)
        {
            string strValue = string.Empty;
            XmlNode node = goXmlDoc.SelectSingleNode(Configuration + "/" + appSettings);
            // Throws NullReferenceException if configuration/appSettings is missing; the property
            // wrappers catch this. Only the entries with a key attribute are read, so comments and
            // other nodes are passed over.
            XmlNodeList nodeList = node.SelectNodes("*[@" + key + "]");

            string k = string.Empty;

            foreach (XmlNode n in nodeList)
            {
                // The XPath filter guarantees a key attribute, so this lookup always finds one.
                k = n.Attributes[key].Value;

                if (k == strKey)
                {
                    // An entry that has a key but no value attribute throws here, and the property
                    // wrappers catch it.
                    strValue = n.Attributes[value].Value;
                    // With duplicate keys, the first entry in document order wins.
                    break;
                }
            }

            return strValue;
        }

        /// <summary>
        /// 设置一个键值对(configuration/appSettings)
        /// </summary>
        /// <param name="strKey">键</param>
        /// <param name="strValue">值</param>
        private void SetValue(string strKey, string strValue)
        {
            XmlNode node = goXmlDoc.SelectSingleNode(Configuration + "/" + appSettings);
            XmlNodeList nodeList = node.SelectNodes("*[@" + key + "]");

            string k = string.Empty;

            foreach (XmlNode n in nodeList)
            {
                k = n.Attributes[key].Value;

                if (k == strKey)
                {
                    // Only the first matching entry is changed.
                    n.Attributes[value].Value = strValue;
                    break;
                }
            }

            // An absent key is added as a new entry.
            if (k != strKey)
            {
                XmlElement oAdd = goXmlDoc.CreateElement("add");
                oAdd.SetAttribute(key, strKey);
                oAdd.SetAttribute(value, strValue);
                // New entries are appended as add elements at the end of appSettings.
                node.AppendChild(oAdd);
            }

            // The whole document is written back to the file on every set.
            goXmlDoc.Save(EMSLogDllConfig);
        }



        #endregion
    }
}
