namespace RemoteSW
{
    /// <summary>
    /// An already translated error message. The main view model raises its errors as critical, the
    /// device settings view model raises them as not critical.
    /// </summary>
    public class ErrorMessageEventArgs : MessageEventArgs
    {
        public bool IsCritical { get; private set; }

        public ErrorMessageEventArgs(string message, bool isCritical = false)
            : base(message)
        {
            IsCritical = isCritical;
        }
    }
}
