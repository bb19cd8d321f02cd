/*
 * Loads language files and applies the current language to registered forms by setting control
 * text from each control's Tag key. SearchTranslationFiles fills LanguageList and chooses the
 * current language, and Translate relies on FormsCollection to gather a form's tagged items before
 * setting their text. Lookups fall back to the language named "English" when the current one has
 * no entry. Nothing is translated until a current language exists.
 */
namespace CameraStudio
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.IO;
    using System.Reflection;
    using ASCOM.JallaVex;

	internal static class Translations
	{
		private static Language CurLang = null;
        public static List<Language> LanguageList = new List<Language>();
        public static event FormTranslatedDelegate FormTranslated;

        public static Language CurrentLanguage
		{
            get { return CurLang; }
            // Null and unchanged values are ignored, so once set the current language cannot be
            // cleared through this property.
            set
            {
                if (CurLang == value)
                    return;
                if (value == null)
                    return;
                CurLang = value;
            }
		}

        public static void SetCurrentLanguage(string language)
        {
            // First language whose Name matches exactly wins; with no match the current language
            // stays as it was.
            foreach (Language lang in LanguageList)
                if (lang.Name == language)
                {
                    CurLang = lang;
                    return;
                }
        }

        public static List<Language> SearchTranslationFiles()
        {
            LanguageList.Clear();
            try
            {
                string AppPath1 = System.Reflection.Assembly.GetExecutingAssembly().Location;
                // Both the process current directory and the scan folder come from the application
                // location, so the search does not depend on where the program was launched.
                Environment.CurrentDirectory = Path.GetDirectoryName(AppPath1);
                string AppPath = Application.StartupPath;

                DirectoryInfo d = new DirectoryInfo(AppPath);
                FileInfo[] Files = d.GetFiles("*.cst");
                foreach (FileInfo file in Files)
                {
                    Language lang = new Language();
                    if (lang.LoadFile(file.FullName))
                    {
                        LanguageList.Add(lang);
                        // Each loaded file becomes current in turn, so without an English file the
                        // last one loaded stays selected.
                        SetCurrentLanguage(lang.Name);
                    }
                }
            }
            catch { }
            // English overrides the scan's choice when it was loaded.
            SetCurrentLanguage("English");
            return LanguageList;
        }

        public static void Translate(Form f)
        {
            if (CurLang == null)
                return;

            // This call refills FormsCollection's item lists, so it must come before the two loops
            // that read them.
            List<Control> ControlsList = FormsCollection.GetAllFormControls(f);

            foreach (Control c in ControlsList)
                SetText(c, c.Tag.ToString());

            foreach (ToolStripMenuItem item in FormsCollection.ToolStripMenuItemList)
                SetText(item, (item.Tag).ToString());

            foreach (ToolStripItem item in FormsCollection.ToolStripItemList)
                if (item.Tag != null)
                    SetText(item, item.Tag.ToString());

            // Raised only after every collected control and item has its new text.
            if (FormTranslated != null)
                FormTranslated(f);
        }
 

        /// <summary>
        /// Retrieves the current translation for the given tag
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public static string Get(object tag)
        {
            if (tag == null)
                return string.Empty;
            if (tag.ToString() == null)
                return string.Empty;
            return Get(tag.ToString());
        }

        /// <summary>
        /// Retrieves the current translation for the given tag
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public static string Get(string tag)
        {
            if (CurLang == null)
                return string.Empty;
            // Fallback order is the current language, then English, then an empty string, so
            // callers never receive null.
            string translation = CurLang.GetTranslation(tag);
            if (translation == null)
                translation = GetEnglish(tag);
            
            if (translation != null)
                return translation;
            return string.Empty;
        }

        /// <summary>
        /// Returns the English translation of the tag, which can be null if that language lacks it,
        /// or an empty string when no English language is loaded.
        /// </summary>
        public static string GetEnglish(string tag)
        {
            string translation;

            foreach (Language lang in LanguageList)
            {
                if (lang.Name == "English")
                {
                    translation = lang.GetTranslation(tag);
                    return translation;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Reverse lookup: finds the key whose English text matches, then translates the key with a
        /// T_ prefix, so a key of X is looked up as T_X.
        /// </summary>
        public static string GetFromEnglish(string englishName)
        {
            string key;
            string translation;

            foreach (Language lang in LanguageList)
            {
                if (lang.Name == "English")
                {
                    key = lang.GetKey(englishName);
                    if (key != null)
                    {
                        translation = Translations.Get("T_" + key);
                        if (translation == null)
                            return (englishName);
                        // An empty translation falls back to the English text, so the result is
                        // never blank for a known key.
                        if (translation == string.Empty)
                            return (englishName);
                        return (translation);
                    }
                    return (englishName);
                }
            }
            return (englishName);
        }

		public static void SetText(Control container, String tag)
		{
            if (CurLang == null)
                return;
            string translation = CurLang.GetTranslation(tag);
            if (translation == null)
                translation = GetEnglish(tag);

            // Null or empty results leave the existing text untouched, so untranslated tags keep
            // their designer text.
            if (translation != null)
                if (translation != string.Empty)
				    container.Text = translation;
		}

        /// <summary>
        /// Chosen for the menu item list over the ToolStripItem overload because its parameter type
        /// is more specific; the logic is the same.
        /// </summary>
        public static void SetText(ToolStripMenuItem container, string tag)
        {
            if (CurLang == null)
                return;
            string translation = CurLang.GetTranslation(tag);
            if (translation == null)
                translation = GetEnglish(tag);
            if (translation != null)
                if (translation != string.Empty)
                    container.Text = translation;
        }

        public static void SetText(ToolStripItem container, string tag)
        {
            if (CurLang == null)
                return;
            string translation = CurLang.GetTranslation(tag);
            if (translation == null)
                translation = GetEnglish(tag);

            if (translation != null)
                if (translation != string.Empty)
                    container.Text = translation;
        }
    }	
}
