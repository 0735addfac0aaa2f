using System;
using System.Reflection;


namespace EMSLog.Common
{
    /// <summary>
    /// 枚举辅助类
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// 获取枚举需要展示的描述
        /// </summary>
        /// <param name="value">枚举值</param>
        /// <returns></returns>
        public static string GetDescription(Enum value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }


            string description = value.ToString();
            FieldInfo fieldInfo = value.GetType().GetField(description);

            // A value that matches no single field, such as a combined flag or an undefined
            // number, has no attribute to read: its ToString text is returned.
            if (fieldInfo == null)
            {
                return description;
            }

            // Inherited attributes are not searched; only the attribute placed directly on the
            // field counts.
            EnumDescriptionAttribute[] attributes = (EnumDescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(EnumDescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
            {
                // The first attribute is used when present; otherwise the member name from
                // ToString is returned.
                description = attributes[0].Description;
            }

            return description;
        }
    }


}
