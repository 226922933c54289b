using System.ComponentModel;

namespace ELREVEX.Infrastructure.ExtensionMethods
{
    public static class EnumerableExtensions
    {
        #region  IEnumerable 

        /// <summary>
        /// Exetension method for IEnumerable to process something on each item of a list
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> sequence, Action<T> action)
        {
            // The sequence is enumerated once, eagerly; an exception from the action stops the
            // loop with earlier items already processed.
            foreach (T local in sequence)
            {
                action(local);
            }
        }

        #endregion

        /// <summary>
        /// used to get the value of a DescriptAttribute on an enum
        /// </summary>
        public static string Description(this Enum value)
        {
            // GetField returns null when the value has no named member, such as a combined flags
            // value, so the name fallback is used.
            object[] objArray = value.GetType().GetField(value.ToString())?.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (objArray != null && objArray.Any())
            {
                return (objArray.First() as DescriptionAttribute).Description;
            }
            var info = System.Globalization.CultureInfo.CurrentCulture.TextInfo;
            // Without the attribute, underscores become spaces and the text is title cased, so
            // "DARK_GREY" gives "Dark Grey".
            return info.ToTitleCase(info.ToLower(value.ToString().Replace("_", " ")));

        }
    }
}
