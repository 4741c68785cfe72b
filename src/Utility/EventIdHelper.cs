/*
 * Builds and splits ids of the form prefix|id, e.g. WrapId("quest", 7) gives "quest|7".
 */
namespace Assets.Scripts.Utility
{
    internal static class EventIdHelper
    {
        #region Data

        private const char DIVIDER = '|';

        #endregion

        #region Methods

        public static string WrapId(string prefix, string id)
        {
            return string.Format("{0}{1}{2}", prefix, DIVIDER, id);
        }

        public static string WrapId(string prefix, int id)
        {
            return string.Format("{0}{1}{2}", prefix, DIVIDER, id);
        }

        /// <summary>
        /// Returns the text between the first and second divider only when the part before the
        /// first divider matches prefix ignoring case; null when there is no divider or the prefix
        /// differs.
        /// </summary>
        public static string DewrapId(string prefix, string id)
        {
            var split = id.Split(DIVIDER);

            if (split.Length < 2)
            {
                return null;
            }

            if (!split[0].Equals(prefix, System.StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            return split[1];
        }

        /// <summary>
        /// Same split without checking the prefix, so "any|7" gives "7".
        /// </summary>
        public static string DewrapId(string id)
        {
            var split = id.Split(DIVIDER);

            if (split.Length < 2)
            {
                return null;
            }

            return split[1];
        }

        #endregion
    }
}
