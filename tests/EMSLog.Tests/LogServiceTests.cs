/*
 * Tests DBLogService, which writes operation and exception logs and reads them back with user,
 * type and state names filled in. Users.Put rebuilds EMSSet's users and roles before each test,
 * and Users.OperLog builds a log with fixed machine details. The tests cover monthly tables, date
 * swapping, filters, reading by role, deleted users, the Error text left after a refused write,
 * and exception text longer than a hundred characters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EMSLog.Common;
using EMSLog.ObjectsType;
using Xunit;

namespace EMSLog.Tests
{
    /// <summary>
    /// The users and roles of EMSSet that the log tests read names from: 张三 and 李四 operators,
    /// 王五 of the role that reads every user's logs, 赵六 deleted.
    /// </summary>
    static class Users
    {
        /// <summary>
        /// Everything runs in one transaction. Users are deleted before roles, and all existing
        /// rows are removed first, so every test starts from exactly these four users whatever
        /// earlier runs left.
        /// </summary>
        public static void Put()
        {
            new DatabaseSQL(LogConfig.Instance.EMSSetStr).ExecuteSqlTran(new ArrayList
            {
                "delete from SC_User",
                "delete from SC_Role",
                "insert into SC_Role(RoleID, RoleName) values(1, N'超级管理员')",
                "insert into SC_Role(RoleID, RoleName) values(2, N'操作员')",
                "insert into SC_User(UserID, UserName, RoleID, IsDelete) values(101, N'张三', 2, 0)",
                "insert into SC_User(UserID, UserName, RoleID, IsDelete) values(102, N'李四', 2, 0)",
                "insert into SC_User(UserID, UserName, RoleID, IsDelete) values(103, N'王五', 1, 0)",
                "insert into SC_User(UserID, UserName, RoleID, IsDelete) values(104, N'赵六', 2, 1)",
            });
        }

        /// <summary>
        /// Desc holds an apostrophe, so a write that doesn't quote its text correctly fails; the
        /// read-back test checks that it survives.
        /// </summary>
        public static OperLogInfo OperLog(int userID, DateTime time, ELogType type, EOperLogState state)
        {
            return new OperLogInfo
            {
                UserID = userID, CreateTime = time, TypeID = type, State = state,
                SystemName = "EMS", ModuleName = "日志", IP = "127.0.0.1", Machine = "ems-01", Desc = "it's " + type,
            };
        }
    }

    public class LogServiceTests
    {
        /// <summary>
        /// xUnit builds the class once per test, so the users are reset before every test.
        /// </summary>
        public LogServiceTests()
        {
            Users.Put();
        }

        [Fact]
        public void Operation_logs_are_written_to_month_tables_and_read_back_with_names()
        {
            DBLogService service = new DBLogService();
            // service.Error is given as the assertion message, so a failed write shows the
            // service's own reason.
            Assert.True(service.WriteOperLog(Users.OperLog(101, new DateTime(2025, 3, 10, 9, 0, 0), ELogType.Login, EOperLogState.Succeed)), service.Error);
            Assert.True(service.WriteOperLog(Users.OperLog(101, new DateTime(2025, 4, 2, 15, 30, 5), ELogType.Update, EOperLogState.Failed)), service.Error);
            Assert.True(service.WriteOperLog(Users.OperLog(102, new DateTime(2025, 4, 20, 8, 0, 0), ELogType.Login, EOperLogState.Succeed)), service.Error);
            // User 104 is marked deleted; this log is written only to show that a reader of every
            // user's logs doesn't see it.
            Assert.True(service.WriteOperLog(Users.OperLog(104, new DateTime(2025, 4, 21, 8, 0, 0), ELogType.Login, EOperLogState.Succeed)), service.Error);
            // The range spans March and April, so a read must take rows from both month tables.
            DateTime start = new DateTime(2025, 3, 1), end = new DateTime(2025, 4, 30);

            List<OperLogInfo> logs = service.ReadOperLog(101, ELogType.None, EOperLogState.None, start, end);

            // returnOrder desc: the latest first, across the two month tables.
            Assert.Equal(new[] { new DateTime(2025, 4, 2, 15, 30, 5), new DateTime(2025, 3, 10, 9, 0, 0) }, logs.Select(l => l.CreateTime));
            OperLogInfo update = logs[0];
            Assert.Equal(new[] { "张三", "修改", "操作失败", "it's Update", "127.0.0.1" }, new[] { update.UserName, update.TypeName, update.StateName, update.Desc, update.IP });
            // Reversed dates are swapped; with only an end date, isReturnAll reads from defaultStartYear on.
            Assert.Equal(2, service.ReadOperLog(101, ELogType.None, EOperLogState.None, end, start).Count);
            Assert.Equal(2, service.ReadOperLog(101, ELogType.None, EOperLogState.None, new DateTime(), end).Count);
            Assert.Equal(ELogType.Login, service.ReadOperLog(101, ELogType.Login, EOperLogState.None, start, end).Single().TypeID);
            Assert.Equal(EOperLogState.Failed, service.ReadOperLog(101, ELogType.None, EOperLogState.Failed, start, end).Single().State);
            // 王五's role reads every user's logs, but not those of a deleted user.
            Assert.Equal(new[] { "李四", "张三", "张三" }, service.ReadOperLog(103, ELogType.None, EOperLogState.None, start, end).Select(l => l.UserName));

            // User 102 has nothing in March, so the read gives an empty list and sets Error
            // instead of throwing.
            Assert.Empty(service.ReadOperLog(102, ELogType.None, EOperLogState.None, start, new DateTime(2025, 3, 31)));
            Assert.Equal("读操作日志失败\r\n不存在日志信息", service.Error);
        }

        [Fact]
        public void A_log_without_a_type_is_refused_and_its_caller_keeps_the_reason()
        {
            DBLogService service = new DBLogService();

            Assert.False(service.WriteOperLog(Users.OperLog(101, DateTime.Now, ELogType.None, EOperLogState.Succeed)));
            // Another client's call on the single instance, meanwhile, leaves this caller's reason.
            Thread other = new Thread(() => service.WriteOperLog(Users.OperLog(101, DateTime.Now, ELogType.Login, EOperLogState.Succeed)));
            other.Start();
            other.Join();
            // The expected text joins the service's prefix and the check's message with a line
            // break.
            Assert.Equal("写操作日志失败\r\nLogDBAccess.CheckOperLogInfo:操作类型不能为none", service.Error);

            // TypeID is left at its default, which the check reports as none, so the write is
            // refused.
            Assert.False(service.WriteExpLog(new ExpLogInfo { SystemName = "EMS", ModuleName = "服务", IP = "127.0.0.1", Machine = "ems-02", ExpInfo = "端口被占用" }));
            // Unlike the operation log, the exception-log message joins its prefix with a colon
            // rather than a line break.
            Assert.Equal("写异常日志失败:LogDBAccess.CheckExpLogInfo:操作类型不能为none", service.Error);
        }

        [Fact]
        public void Exception_logs_are_written_and_read_back_with_names()
        {
            DBLogService service = new DBLogService();
            // A stack trace runs to far more than a hundred characters.
            string trace = "端口被占用\r\n" + string.Concat(Enumerable.Repeat("   at EMSLog.DBLogService.WriteExpLog(ExpLogInfo oLogInfo)\r\n", 4));
            ExpLogInfo log = new ExpLogInfo
            {
                UserID = 102, CreateTime = new DateTime(2025, 5, 6, 7, 8, 9), TypeID = ELogType.ServiceStart,
                SystemName = "EMS", ModuleName = "服务", IP = "127.0.0.1", Machine = "ems-02", ExpInfo = trace,
            };
            Assert.True(service.WriteExpLog(log), service.Error);

            ExpLogInfo read = service.ReadExpLog(102, ELogType.ServiceStart, new DateTime(2025, 5, 1), new DateTime(2025, 5, 31)).Single();

            // The whole trace must come back unchanged, so ExpInfo isn't cut at a hundred
            // characters.
            Assert.Equal(new[] { "李四", "启动服务", trace, "ems-02" }, new[] { read.UserName, read.TypeName, read.ExpInfo, read.Machine });
            Assert.Equal(log.CreateTime, read.CreateTime);
        }
    }
}
