using System.Reflection;
using RemoteSW.Languages;

namespace RemoteSW.ViewModels
{
    /// <summary>
    /// Backs the about window: the program's name and version, from its assembly.
    /// </summary>
    public class AboutViewModel : BaseViewModel
    {
        public string ProgramName
        {
            get { return Assembly.GetExecutingAssembly().GetName().Name; }
        }

        public string Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public AboutViewModel(ITranslator translator)
            : base(translator)
        {
        }
    }
}
