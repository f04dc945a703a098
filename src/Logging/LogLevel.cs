namespace BRARETEC.Logging
{
    /// <summary>
    /// Higher numbers mean less severe, so a numeric threshold check depends on this order; Debug, the least severe, stands apart at 0.
    /// </summary>
    public enum LogLevel
    {
        Information = 3,
        Warning     = 2,
        Error       = 1,
        Debug       = 0
    }
}
