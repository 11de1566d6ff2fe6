#region Using
using System;
using System.ComponentModel;
using System.Reflection;
#endregion

namespace Shared
{
    /// <summary>
    /// Расширение метода EnumExtensions;
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Метод, возвращающий описание атрибута по заданному значению;
        /// </summary>
        /// <param name="enumValue">Значение Enum;</param>
        /// <returns></returns>
        public static string GetDescription(this Enum enumValue)
        {
            // An undefined number or a flag combination gives text that matches no field, so the
            // field is null and the code falls back to ToString.
            FieldInfo field = enumValue.GetType().GetField(enumValue.ToString());

            if (field != null)
            {
                var attribute = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
                // A member without DescriptionAttribute yields an empty array, and its name is
                // returned.
                if (attribute != null && attribute.Length > 0)
                {
                    return attribute[0].Description;
                }
            }

            return enumValue.ToString();
        }
    }
}
