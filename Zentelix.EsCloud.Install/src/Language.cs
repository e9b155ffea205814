/*
 * Pairs a language's display text with its identifier value.
 */
namespace Zentelix.EsCloud.Install
{
    public class Language
    {
        public string DisplayName { get; set; }

        /// <summary>
        /// 语言标识，如：“zh-cn”
        /// </summary>
        public string Value { get; set; }
    }
}
