namespace BRARETEC.Logging
{
    /// <summary>
    /// Higher numbers mean less severe, so a numeric threshold check depends on this order.
    /// </summary>
    public enum LogLevel
    {
        Information = 3,
        Warning     = 2,
        Error       = 1,
        Debug       = 0
    }
}
