using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Peltania.Electronics {
    /// <summary>
    /// Provides additional functions to augment System.Enum.
    /// </summary>
    public class EnumHelper {
        /// <summary>
        /// Gets a string in the format of an enum's "Description" attribute.
        /// </summary>
        /// <param name="format">The enumeration to describe.</param>
        /// <returns>The value of enum that's described in the attribute "Description".</returns>
        public static string GetEnumDescription(Enum format) {
            // Throws when the value has no Description attribute, and also for combined flags or
            // undefined values, since those have no matching member.
            return ((DescriptionAttribute)format.GetType().GetMember(format.ToString())[0].GetCustomAttributes(typeof(DescriptionAttribute), false)[0]).Description;
        }
    }
}
