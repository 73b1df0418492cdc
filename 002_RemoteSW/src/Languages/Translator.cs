using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using RemoteSW.LangResources;

namespace RemoteSW.Languages
{
    /// <summary>
    /// Translator over the program's resources (LangResources/Strings.resx, one resx per language).
    /// </summary>
    public class Translator : ITranslator
    {
        /// <summary>
        /// The language of the neutral resources.
        /// </summary>
        private const string NeutralLanguage = "en";

        public event EventHandler LanguageChanged;

        public IDictionary<string, string> AvailableLanguages { get; private set; }

        public Translator()
        {
            AvailableLanguages = new Dictionary<string, string>();
            AvailableLanguages.Add(NeutralLanguage, Strings.ResourceManager.GetString("AAA_LANGUAGE", CultureInfo.GetCultureInfo(NeutralLanguage)));
        }

        /// <summary>
        /// A key with no text (for example an exception message that is not a resource key) comes back
        /// unchanged, so the user still sees it.
        /// </summary>
        public string this[string key]
        {
            get
            {
                return (key == null ? null : Strings.ResourceManager.GetString(key, Strings.Culture)) ?? key;
            }
        }

        public void UpdateLanguage(string key)
        {
            if (key == null || !AvailableLanguages.ContainsKey(key))
                return;
            Strings.Culture = CultureInfo.GetCultureInfo(key);
            Thread.CurrentThread.CurrentUICulture = Strings.Culture;
            LanguageChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
