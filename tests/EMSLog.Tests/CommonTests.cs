/*
 * Tests for EMSLog.Common's settings, connection-string, enum and message-box helpers. The
 * LogConfig tests go through WithSettings: it rewrites the appSettings of the config file, clears
 * LogConfig's cached instance by reflection so the next Instance is built from the edited file,
 * runs the checks, then restores the file text and clears the cache again. The message-box test
 * opens a real window and closes it from a timer. The other tests call the helpers directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using EMSLog.Common;
using EMSLog.ObjectsType;
using Xunit;

namespace EMSLog.Tests
{
    public class CommonTests
    {
        static readonly string ConfigPath = Path.Combine(Application.StartupPath, "EMSLog.dll.config");

        /// <summary>
        /// Runs check on the settings file as edit leaves it, loaded anew by LogConfig.Instance,
        /// then puts the file back.
        /// </summary>
        static void WithSettings(Action<XmlElement> edit, Action check)
        {
            // The exact text is kept so that the finally block can restore the file even when edit
            // or check throws.
            string original = File.ReadAllText(ConfigPath);
            // If the private static field goLogConfig is renamed, GetField returns null and the
            // SetValue calls below fail with a NullReferenceException.
            FieldInfo instance = typeof(LogConfig).GetField("goLogConfig", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(ConfigPath);
                edit((XmlElement)doc.SelectSingleNode("configuration/appSettings"));
                doc.Save(ConfigPath);
                // The cache is cleared only after the save, so the first LogConfig.Instance in
                // check reads the edited file rather than an instance left by an earlier test.
                instance.SetValue(null, null);
                check();
            }
            finally
            {
                File.WriteAllText(ConfigPath, original);
                // The cache is cleared again after the restore, so later tests don't keep an
                // instance built from the edited settings.
                instance.SetValue(null, null);
            }
        }

        static string FileSetting(string key)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(ConfigPath);
            // This reads the value straight from the file, apart from LogConfig, so a test can see
            // what a setter actually wrote; a missing key makes SelectSingleNode return null and
            // .Value throw.
            return doc.SelectSingleNode("configuration/appSettings/add[@key='" + key + "']/@value").Value;
        }

        [Fact]
        public void LogConfig_reads_the_settings_file_and_a_set_rewrites_it()
        {
            // A comment in the settings, as a hand-edited file has, is passed over.
            WithSettings(settings => settings.PrependChild(settings.OwnerDocument.CreateComment("数据库连接")), () =>
            {
                // The expected values are those in the test copy of the settings file; the comment
                // added by the edit must not shift or hide them.
                Assert.Equal("server=127.0.0.1;database=EMSSet;user id=sa;password=sa", LogConfig.Instance.EMSSetStr);
                Assert.Equal(2011, LogConfig.Instance.DefaultStartYear);
                Assert.True(LogConfig.Instance.IsReturnAll);
                Assert.Equal(new[] { "超级管理员" }, LogConfig.Instance.ReturnAllRole);

                string connection = "server=localhost;database=EMSAccess2;user id=log;password=pw";
                // Setting the property is expected both to change what Instance returns and to
                // rewrite dbEMSAccess in the file.
                LogConfig.Instance.EMSAccessStr = connection;
                Assert.Equal(connection, LogConfig.Instance.EMSAccessStr);
                Assert.Equal(connection, FileSetting("dbEMSAccess"));
            });
        }

        [Fact]
        public void LogConfig_falls_back_where_a_setting_is_missing_or_unreadable()
        {
            WithSettings(settings =>
            {
                // Values that can't be parsed or aren't accepted are expected to give fallbacks:
                // "ASC" reads back as "desc", and the removed returnAllRole gives an empty list.
                settings.SelectSingleNode("add[@key='defaultStartYear']/@value").Value = "two thousand";
                settings.SelectSingleNode("add[@key='isReturnAll']/@value").Value = "maybe";
                settings.SelectSingleNode("add[@key='returnOrder']/@value").Value = "ASC";
                settings.RemoveChild(settings.SelectSingleNode("add[@key='returnAllRole']"));
            }, () =>
            {
                Assert.Equal(2011, LogConfig.Instance.DefaultStartYear);
                Assert.True(LogConfig.Instance.IsReturnAll);
                Assert.Equal("desc", LogConfig.Instance.ReturnOrder);
                Assert.Empty(LogConfig.Instance.ReturnAllRole);
            });
        }

        [Fact]
        public void DBFrmSetHelp_turns_parts_into_a_connection_string_and_back()
        {
            // The server carries a port after a comma and the password contains an @, so the round
            // trip must not split on either.
            DCDatabase parts = new DCDatabase { Server = "127.0.0.1,1433", Database = "EMSAccess", UserID = "sa", Password = "p@ss" };

            string connection = DBFrmSetHelp.DCDatabaseToConnStr(parts);
            DCDatabase back = DBFrmSetHelp.ConnStrToDCDatabase(connection);

            Assert.Equal("server=127.0.0.1,1433;database=EMSAccess;user id=sa;password=p@ss", connection);
            Assert.Equal(new[] { "127.0.0.1,1433", "EMSAccess", "sa", "p@ss" }, new[] { back.Server, back.Database, back.UserID, back.Password });
            // An empty field keeps its place.
            back = DBFrmSetHelp.ConnStrToDCDatabase(DBFrmSetHelp.DCDatabaseToConnStr(new DCDatabase { Server = "ems", Database = "", UserID = "sa", Password = "" }));
            Assert.Equal(new[] { "ems", "", "sa", "" }, new[] { back.Server, back.Database, back.UserID, back.Password });
        }

        [Fact]
        public void EnumHelper_gives_the_description_or_else_the_member_name()
        {
            Assert.Equal("操作失败", EnumHelper.GetDescription(EOperLogState.Failed));
            Assert.Equal("Login", EnumHelper.GetDescription(ELogType.Login));
        }

        [Fact]
        public void MessageShow_ShowInfo_opens_a_box_titled_提示_with_the_text()
        {
            string text = "日志服务已启动";
            Form seen = null;
            // This is a Windows Forms timer, so it ticks only while a message loop runs on this
            // thread. ShowInfo blocks until its box closes, so the test relies on the box's own
            // loop firing the tick; the tick then finds and closes the box, and ShowInfo returns.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                seen = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "提示");
                if (seen != null)
                {
                    timer.Stop();
                    seen.Close();
                }
            };
            timer.Start();

            MessageShow.ShowInfo(text);

            Assert.NotNull(seen);
            // The text is looked for in any private string field of the form, not in a control.
            Assert.Contains(seen.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance),
                field => field.FieldType == typeof(string) && text.Equals(field.GetValue(seen)));
        }
    }
}
