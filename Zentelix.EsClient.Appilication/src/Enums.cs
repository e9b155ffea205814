namespace Zentelix.EsClient.Appilication
{
    /// <summary>How a dispatch message is answered: at once, or later.</summary>
    public enum CommunicationType
    {
        Sync,
        Async
    }

    /// <summary>What the dispatcher does with a run that was missed.</summary>
    public enum ExecuteType
    {
        Miss,
        Immediately
    }

    public enum DBType
    {
        Mssql
    }

    /// <summary>The operation logs that go to the cloud.</summary>
    public enum EsCloudLogType
    {
        StartLog,
        LoginLog,
        ActiveLog,
        OperatorLog,
        ErrorLog,
        ShutdownLog
    }
}
