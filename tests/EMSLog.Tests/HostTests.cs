/*
 * Opens the EMSLog host at a test address and talks to it as a WCF client over BasicHttpBinding.
 * One operation log is written and read back through the ILog contract, and the test checks the
 * names the service adds and the stored time. The host is opened on a separate thread, and the
 * client factory and host are closed in the finally block.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using EMSLog.ObjectsType;
using Xunit;

namespace EMSLog.Tests
{
    public class HostTests
    {
        [Fact]
        public void A_WCF_client_writes_and_reads_operation_logs_through_the_host()
        {
            // The users are seeded first, because the service reads user 102's name from SC_User.
            Users.Put();
            string address = "http://localhost:8732/EMSLogTest";
            // Mono's ServiceHost.Open leaves an ambient transaction on the thread that opens it,
            // which Close completes and every later SqlConnection.Open there then refuses: the
            // host is opened on a thread of its own.
            ServiceHost host = null;
            Exception failure = null;
            Thread opener = new Thread(() =>
            {
                try { host = EMSLogHost.Program.Open(address); }
                catch (Exception e) { failure = e; }
            });
            opener.Start();
            opener.Join();
            Assert.Null(failure);
            ChannelFactory<ILog> factory = new ChannelFactory<ILog>(new BasicHttpBinding(), address);
            try
            {
                ILog client = factory.CreateChannel();
                DateTime time = new DateTime(2025, 6, 15, 10, 20, 30);

                Assert.True(client.WriteOperLog(Users.OperLog(102, time, ELogType.Delete, EOperLogState.Succeed)));
                // EOperLogState.None reads logs in every state; Single fails if the June range
                // holds more or fewer than this one log.
                OperLogInfo read = client.ReadOperLog(102, ELogType.Delete, EOperLogState.None, new DateTime(2025, 6, 1), new DateTime(2025, 6, 30)).Single();

                Assert.Equal(new[] { "李四", "删除", "操作成功" }, new[] { read.UserName, read.TypeName, read.StateName });
                // The stored time must come back exactly, to the second, through the service and
                // the database.
                Assert.Equal(time, read.CreateTime);
            }
            finally
            {
                factory.Close();
                host.Close();
            }
        }
    }
}
