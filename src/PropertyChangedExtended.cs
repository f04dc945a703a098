namespace BRARETEC
{
    /// <summary>
    /// Raised in place of the standard property-changed notification, with extended event
    /// arguments.
    /// </summary>
    public interface INotifyPropertyChangedExtended
    {
        event PropertyChangedExtendedEventHandler PropertyChangedExtended;
    }

    public delegate void PropertyChangedExtendedEventHandler(object sender, PropertyChangedExtendedEventArgs e);
}
