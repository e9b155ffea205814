/*
 * Converts strings to and from Base64 text through a chosen character encoding; the
 * single-argument overloads fix that encoding to UTF-8. Encoding turns text into bytes and then
 * into Base64, and decoding reverses both steps.
 */
namespace Zentelix.EsClient.Appilication
{
    public static class Base64Utils
    {
        /// <summary>
        /// Base64编码
        /// </summary>
        /// <param name="source">要编码的字符串</param>
        /// <returns>编码后的结果</returns>
        public static string EncodeBase64(string source)
        {
            return EncodeBase64(System.Text.Encoding.UTF8, source);
        }

        /// <summary>
        /// Base64解码
        /// </summary>
        /// <param name="result">要解码的字符</param>
        /// <returns>解码的结果</returns>
        public static string DecodeBase64(string result)
        {
            return DecodeBase64(System.Text.Encoding.UTF8, result);
        }

        /// <summary>
        /// Base64编码
        /// </summary>
        /// <param name="encode">字符编码</param>
        /// <param name="source">要编码的字符串</param>
        /// <returns>编码后的结果</returns>
        public static string EncodeBase64(System.Text.Encoding encode, string source)
        {
            string result = "";
            // GetBytes runs before the try, so a null source throws instead of being echoed back;
            // only the Base64 conversion falls back to the input.
            byte[] bytes = encode.GetBytes(source);
            try
            {
                result = System.Convert.ToBase64String(bytes);
            }
            catch
            {
                result = source;
            }
            return result;
        }

        /// <summary>
        /// Base64解码
        /// </summary>
        /// <param name="encode">字符编码</param>
        /// <param name="result">要解码的字符</param>
        /// <returns>解码后的结果</returns>
        public static string DecodeBase64(System.Text.Encoding encode, string result)
        {
            string decode = "";
            // The Base64 parse sits outside the try, so malformed text such as "abc" (length not a
            // multiple of four) reaches the caller as a FormatException; only a failure in
            // GetString returns the input unchanged.
            byte[] bytes = System.Convert.FromBase64String(result);
            try
            {
                decode = encode.GetString(bytes);
            }
            catch
            {
                decode = result;
            }
            return decode;
        }
    }
}
