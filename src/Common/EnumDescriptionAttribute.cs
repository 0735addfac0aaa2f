/*
 * Attaches one fixed description text to an enum field. EnumHelper.GetDescription reads it and
 * uses the field name when the attribute is absent. The text can be set only through the
 * constructor.
 */
using System;

namespace EMSLog.Common
{
    /// <summary>
    /// 枚举属性描述
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class EnumDescriptionAttribute : System.Attribute
    {
        private String description;
        /// <summary>
        /// 属性描述
        /// </summary>
        public String Description
        {
            get
            {
                return this.description;
            }
        }
        /// <summary>
        /// 属性描述
        /// </summary>
        /// <param name="description"></param>
        public EnumDescriptionAttribute(String description)
        {
            this.description = description;
        }
    }
}
