/*
 * Provides an event contract for property changes that also report the old and new value.
 * Implementers raise PropertyChangedExtended with PropertyChangedExtendedEventArgs, which derives
 * from the standard PropertyChangedEventArgs, so it can be passed wherever that type is expected.
 */
namespace BRARETEC
{
    public interface INotifyPropertyChangedExtended
    {
        event PropertyChangedExtendedEventHandler PropertyChangedExtended;
    }

    public delegate void PropertyChangedExtendedEventHandler(object sender, PropertyChangedExtendedEventArgs e);

    /// <summary>
    /// Property-changed arguments that also carry the property's old and new value.
    /// </summary>
    public class PropertyChangedExtendedEventArgs : System.ComponentModel.PropertyChangedEventArgs
    {
        /// <summary>
        /// Both values are stored as given, with no check, so either may be null.
        /// </summary>
        public PropertyChangedExtendedEventArgs(string propertyName, object oldValue, object newValue) : base(propertyName)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public object OldValue { get; }
        public object NewValue { get; }
    }
}
