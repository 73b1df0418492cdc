using System;
using System.Collections.Generic;

namespace RemoteSW.Languages
{
    /// <summary>
    /// Gives the program's texts in the current user-interface language.
    /// </summary>
    public interface ITranslator
    {
        /// <summary>
        /// The text for a resource key in the current language.
        /// </summary>
        string this[string key] { get; }

        /// <summary>
        /// The languages the program has texts for: culture name -> the language's own name.
        /// </summary>
        IDictionary<string, string> AvailableLanguages { get; }

        /// <summary>
        /// Switches to the language with the given culture name; null or an unknown name changes nothing.
        /// </summary>
        void UpdateLanguage(string key);

        /// <summary>
        /// Raised after UpdateLanguage switched the language, so that the view models refresh their texts.
        /// </summary>
        event EventHandler LanguageChanged;
    }
}
