/*
 * Runs SQL text against SQL Server using the connection string passed to the constructor, which is
 * the only state the object keeps. Every method opens its own SqlConnection and closes it before
 * returning, so calls share no open connection and no transaction. Queries return a DataSet or its
 * first DataTable, plain statements run without a result, a list of statements runs inside one
 * transaction, and the scalar call returns a single value. Most failures are rethrown as a plain
 * Exception whose message is a Chinese prefix followed by the provider's message.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

namespace EMSLog.Common
{
    public class DatabaseSQL
    {
        /// <summary>
        /// Set once by the constructor and read by every method; nothing checks it until a
        /// connection is opened.
        /// </summary>
        string m_ConnStr = "";
        /// <summary>
        /// 构造函数，创建DatabaseSQL对象时必须传入SQLServer的连接字符串
        /// </summary>
        /// <param name="sConnStr"></param>
        public DatabaseSQL(string sConnStr)
        {
            m_ConnStr = sConnStr;
        }

        /// <summary>
        /// 测试数据链接
        /// </summary>
        /// <returns></returns>
        public bool testConnection()
        {
            SqlConnection objConnection = new SqlConnection(m_ConnStr);
            try
            {
                // Open throws on a bad string or an unreachable server, and the catch turns that
                // into false instead of an exception.
                objConnection.Open();
                if (objConnection.State == ConnectionState.Open)
                    return true;
                else
                    return false;
            }
            catch (System.Exception ex)
            {
                objConnection.Close();
                string sErr = "无法连接到数据库！\r\n" + ex.Message;
                return false;
            }
            finally
            {
                objConnection.Close();
            }
        }

        /// <summary>
        /// 执行查询语句返回DataTable
        /// </summary>
        /// <param name="pSql"></param>
        /// <returns></returns>
        public DataTable ExecuteQueryDataTable(string pSql)
        {

            DataSet d = new DataSet();
            SqlConnection objConnection = new SqlConnection(m_ConnStr);
            try
            {
                objConnection.Open();
                SqlDataAdapter ad = new SqlDataAdapter(pSql, objConnection);
                // Fill creates one table for each result set the SQL returns.
                ad.Fill(d);
                // If the SQL returns no result set, Tables is empty and this index throws, which
                // the catch below reports as a query error.
                return d.Tables[0];
            }
            catch (System.Exception ex)
            {
                objConnection.Close();
                string sErr = "执行查询语句出错！\r\n" + ex.Message;
                throw new Exception(sErr);
            }
            finally
            {
                objConnection.Close();
            }
        }


        /// <summary>
        /// 执行查询语句返回DataSet
        /// </summary>
        /// <param name="pSql"></param>
        /// <returns></returns>
        public DataSet  ExecuteQueryDataSet(string pSql)
        {

            DataSet d = new DataSet();
            SqlConnection objConnection = new SqlConnection(m_ConnStr);
            try
            {
                objConnection.Open();
                SqlDataAdapter ad = new SqlDataAdapter(pSql, objConnection);
                ad.Fill(d);
                // All result sets are returned, for SQL that yields more than one.
                return d;
            }
            catch (System.Exception ex)
            {
                objConnection.Close();
                string sErr = "执行查询语句出错！\r\n" + ex.Message;
                throw new Exception(sErr);
            }
            finally
            {
                objConnection.Close();
            }
        }

        /// <summary>
        /// 执行SQL
        /// </summary>
        /// <param name="pSql"></param>
        public void ExecuteSQL (string pSql)
        {
            SqlConnection objConnection = new SqlConnection(m_ConnStr);
            try
            {
                objConnection.Open();
                SqlCommand cm = new SqlCommand();
                cm.Connection = objConnection;

                cm.CommandType = CommandType.Text;
                cm.CommandText = pSql;
                // The affected row count from ExecuteNonQuery is discarded.
                cm.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                objConnection.Close();
                string sErr = "执行查询语句出错！\r\n" + ex.Message;
                throw new Exception(sErr);            
            }
            finally
            {
                objConnection.Close();
            }                        
        }


        /// <summary>
        /// 使用事务执行SQL语句
        /// </summary>
        /// <param name="strSqlList"></param>
        public void ExecuteSqlTran(ArrayList strSqlList)
        {
            using (SqlConnection conn = new SqlConnection(m_ConnStr))
            {
                conn.Open();
                // Every command below runs on this one transaction, so either all the statements
                // are committed or, on a SqlException, none of them is.
                SqlTransaction tran = conn.BeginTransaction();
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = tran;
                try
                {
                    for (int i = 0; i < strSqlList.Count; i++)
                    {
                        string strSql = strSqlList[i].ToString();
                        // Entries whose trimmed text has one character or none are skipped, so
                        // blank items in the list run nothing.
                        if (strSql.Trim().Length > 1)
                        {
                            cmd.CommandText = strSql;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    // Commit is reached only after every statement has run.
                    tran.Commit();
                }
                catch (SqlException E)
                {
                    tran.Rollback();
                    conn.Close();
                    throw new Exception(E.Message);
                }
            }
        }


        /// <summary>
        /// 执行insert语句后的返回主键
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public object ExecuteSqlScalar(string strSql)
        {
            using (SqlConnection connection = new SqlConnection(m_ConnStr))
            {
                SqlCommand cmd = new SqlCommand(strSql, connection);
                try
                {
                    connection.Open();
                    // ExecuteScalar returns the first column of the first row, or null when the
                    // SQL returns no rows, so for an insert the SQL itself must select the new
                    // key.
                    return cmd.ExecuteScalar();
                }
                catch
                {
                    // Unlike the other methods, this one rethrows the original exception
                    // unchanged.
                    connection.Close();
                    throw;
                }
            }
        }

    }
}
