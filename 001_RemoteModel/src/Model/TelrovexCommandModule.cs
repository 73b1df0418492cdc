/*
 * Builds a command module with Telrovex command module settings and no password.
 */
using RemoteModel.Model;

namespace RemoteModel.Model
{
    public class TelrovexCommandModule : CommandModule
    {
        public int? Password { get; set; }

        public TelrovexCommandModule(byte address) : base(address)
        {
            // The Device base constructor leaves Settings null, so it is set here.
            this.Settings = new TelrovexCommandModuleSettings();
            this.Password = null;
        }
    }
}
