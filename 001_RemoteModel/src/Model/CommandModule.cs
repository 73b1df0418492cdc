namespace RemoteModel.Model
{
    /// <summary>
    /// Command Module details
    /// </summary>
    public abstract class CommandModule : Device
    {
        /// <summary>
        /// Initialize a new instance of CommandModule
        /// </summary>
        /// <param name="address">Address of the unit</param>
        public CommandModule(byte address) : base(address)
        {

        }
    }
}
