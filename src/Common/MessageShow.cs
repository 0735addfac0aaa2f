using System.Windows.Forms;

namespace EMSLog.Common
{
    /// <summary>
    /// 系统信息提示
    /// </summary>
    public class MessageShow
    {
        /// <summary>
        /// 显示提示信息
        /// </summary>
        /// <param name="info">信息</param>
        public static void ShowInfo(string info)
        {
            // Shows a blocking modal box, so it is only useful in a process with a desktop
            // session, not in a hosted service.
            MessageBox.Show(info, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        /// <summary>
        /// 显示警告信息
        /// </summary>
        /// <param name="info">信息</param>
        public static void ShowWarning(string info)
        {
            // Same modal box as ShowInfo, with the warning title and icon.
            MessageBox.Show(info, "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        /// <summary>
        /// 显示错误信息
        /// </summary>
        /// <param name="info">信息</param>
        public static void ShowErr(string info)
        {
            // Same modal box as ShowInfo, with the error title and icon.
            MessageBox.Show(info, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
