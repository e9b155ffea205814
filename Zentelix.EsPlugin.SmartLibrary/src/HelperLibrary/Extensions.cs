/*
 * Turns any value, null included, into a string through an extension method callable on every
 * object.
 */
namespace Zentelix.EsPlugin.SmartLibrary.HelperLibrary
{
    public static class Extensions
    {
        /// <summary>
        /// 如果值為 null 則回傳空字串，否則回傳字串表達式
        /// </summary>
        public static string EmptyIfNull(this object value)
        {
            // A non-null value whose ToString returns null still yields null here.
            return value == null ? "" : value.ToString();
        }
    }
}
