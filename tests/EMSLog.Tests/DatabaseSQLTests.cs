/*
 * Runs DatabaseSQL against the EMSSet database: queries that return tables, data sets and scalars,
 * a transaction that must roll back as a whole, and a connection test against a port where no
 * server answers.
 */
using System;
using System.Collections;
using EMSLog.Common;
using Xunit;

namespace EMSLog.Tests
{
    public class DatabaseSQLTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own DatabaseSQL.
        /// </summary>
        readonly DatabaseSQL emsSet = new DatabaseSQL(LogConfig.Instance.EMSSetStr);

        [Fact]
        public void Queries_return_tables_and_scalars()
        {
            Assert.True(emsSet.testConnection());
            Assert.Equal("其它操作", emsSet.ExecuteQueryDataTable("select TypeName from LogType where TypeID = 9").Rows[0][0]);
            Assert.Equal(2, emsSet.ExecuteQueryDataSet("select TypeID from LogType; select TypeName from LogType;").Tables.Count);
            Assert.Equal(9, emsSet.ExecuteSqlScalar("select count(*) from LogType"));
        }

        [Fact]
        public void A_transaction_whose_statement_fails_leaves_nothing_behind()
        {
            ArrayList statements = new ArrayList
            {
                "insert into SC_Role(RoleID, RoleName) values(901, N'临时')",
                "insert into NoSuchTable(ID) values(1)",
            };

            // The second insert fails, so the first insert must be rolled back along with it; the
            // count below checks that role 901 was never kept.
            Assert.Throws<Exception>(() => emsSet.ExecuteSqlTran(statements));
            Assert.Equal(0, emsSet.ExecuteSqlScalar("select count(*) from SC_Role where RoleID = 901"));
        }

        [Fact]
        public void A_server_that_does_not_answer_fails_the_connection_test()
        {
            // Connect Timeout=3 caps how long the failed connection attempt keeps the test
            // waiting.
            Assert.False(new DatabaseSQL("server=127.0.0.1,9;database=EMSSet;user id=sa;password=sa;Connect Timeout=3").testConnection());
        }
    }
}
