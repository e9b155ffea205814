namespace Zentelix.EsPlugin.Common
{
    /// <summary>
    /// How a sample is compared with WarningCondition.AbnormalValue.
    /// </summary>
    public enum CompareOperator
    {
        Gt,
        Lt
    }
}
