/*
 * Lets the user pick a display language by name and applies the choice when the dialog is
 * confirmed. The constructor fills a sorted list of the translator's language names and preselects
 * the current one. DoOK maps the chosen name back to its key for UpdateLanguage.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Practices.Prism.Commands;
using System.Linq;
using RemoteModel.Communications;
using RemoteSW.Languages;
using RemoteSW.LangResources;

namespace RemoteSW.ViewModels
{
    public class LanguageViewModel : BaseViewModel
    {
        private ObservableCollection<string> _languageList;
        private string _selectedLanguage;

        public ObservableCollection<string> LanguageList
        {
            get
            {
                return _languageList;
            }
            set
            {
                SetProperty(ref _languageList, value, "LanguageList");
            }
        }

        public string SelectedLanguage
        {
            get
            {
                return this._selectedLanguage;
            }
            set
            {
                this.SetProperty(ref _selectedLanguage, value, "SelectedLanguage");
            }
        }

        public LanguageViewModel(ITranslator translator)
            : base(translator)
        {
            LanguageList = new ObservableCollection<string>();
            List<string> languages = translator.AvailableLanguages.Values.ToList();
            // Sorting gives an alphabetical list whatever order the dictionary returns its values
            // in.
            languages.Sort();
            foreach (string language in languages)
            {
                LanguageList.Add(language);
            }
            SelectedLanguage = Strings.AAA_LANGUAGE;
        }

        public override void DoOK()
        {
            // If no name equals SelectedLanguage, FirstOrDefault yields a default pair, so the key
            // type's default value is passed on.
            _translator.UpdateLanguage(_translator.AvailableLanguages.FirstOrDefault(x => x.Value == SelectedLanguage).Key);
            base.DoOK();
        }

        public override void UpdateStrings()
        {
            // Bound views re-read the list after a language switch.
            OnPropertyChanged(() => LanguageList);
            base.UpdateStrings();
        }
    }
}
