/*
 * Loads translation files from the folder holding the executing assembly and applies their text to
 * Windows Forms controls whose Tag holds an id such as T_xxxx. Translations.SearchTranslationFiles
 * fills LanguageList with one Language per loaded file and picks the current language; until a
 * current language is set, Translate and SetText do nothing and Get returns empty text.
 * FormsCollection.Add registers a form and translates it at once: GetAllFormControls gathers the
 * tagged controls, menu items and tool strip items into shared static lists, which
 * Translations.Translate then reads back. Missing strings fall back to the English text, and when
 * neither has one the control keeps its existing text.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ASCOM.JallaVex
{      
    //
    // Sets up translations
    // 
    // A translation file is a text file named translation.<Language>.cst, for example:
    //
    //  translation.English.cst
    //  translation.Spanish.cst
    //
    // Each line holds one item in the form xxxx:<translation text>, which is looked up with the tag T_xxxx.
    // Each file contains the entire glossary.
    //
    // An optional language setting file with .csts extension selects the language to start with, by a line like:
    // 
    // SetLanguage:Spanish
    //
    // If it is not present, English is selected when available, otherwise the last language file loaded.
    //
    // Whenever there is no translation for a string in the current language, the English translation is used.
    //
    // IMPORTANT: The language files are searched for in the folder of the executing assembly.
    public class Language
    {
        /// <summary>
        /// Language name taken from the file name by LoadFile, for example "Spanish" from
        /// translation.Spanish.cst; SetCurrentLanguage and the English fallback match on it
        /// exactly.
        /// </summary>
        public string Name = string.Empty;
        private string FilePath;
        /// <summary>
        /// Keys are stored without the "T_" prefix, so the tag T_OK reads the entry from the line
        /// "OK:...".
        /// </summary>
        private Dictionary<string, string> Dic = new Dictionary<string, string>(); // Dictionary is used to track the translation items of a language.

        public Language()
        {
        }
        //
        //
        // Language item for getting a translation
        public string GetTranslation(string id)
        {
            if (id == null)
                return string.Empty;

            // Tags without the T_ prefix are treated as not translatable and give empty text
            // rather than null, so callers never fall back to English for them.
            if (!id.StartsWith("T_"))
                return string.Empty;

            string key = id.Substring(2, id.Length - 2);

            if (!Dic.ContainsKey(key))
            {
                // A missing key returns null for other languages so callers know to try English;
                // English itself returns empty, which SetText treats as "keep the current text".
                if (Name == "English")
                    return string.Empty;
                else
                    return null;

            }

            return Dic[key];
        }
        /// <summary>
        /// Reverse lookup from translation text to key, used by GetFromEnglish; a linear scan that
        /// returns the first matching entry's key, or null when the text is absent.
        /// </summary>
        public string GetKey(string name)
        {

            if (name == null)
                return null;

            if (Dic.ContainsValue(name))
            {
                string key = Dic.First(x => x.Value == name).Key;
                if (key != null && key != string.Empty)
                {
                    return key;
                }
            }

            return null;

        }
        public bool LoadFile(string path)
        {
            try
            {

                if (path == null)
                    return false;

                // These early returns happen before Dic is cleared, so a failed call with a bad
                // path keeps any entries loaded earlier.
                if (File.Exists(path) == false)
                    return false;

                Dic.Clear();

                FilePath = path;

                // For C:\app\translation.Spanish.cst this gives "translation.Spanish", and the
                // lines below cut out "Spanish" as Name.
                path = Path.GetFileNameWithoutExtension(path);


                int start = path.IndexOf("translation.");

                // At this point Dic is already cleared and FilePath set, so a file without
                // "translation." in its name leaves this Language empty.
                if (start < 0)
                    return false;



                start += "translation.".Length;

                Name = path.Substring(start, path.Length - start);


                string line;

                StreamReader file = new System.IO.StreamReader(FilePath);

                while ((line = file.ReadLine()) != null)
                {
                    // Splits at the first colon only, so the text after it may contain further
                    // colons; "Title:A: B" stores key "Title" with value "A: B".
                    int index = line.IndexOf(":");

                    // Lines without a colon, or ending right after it such as "OK:", are skipped.
                    if (index != -1 && (index < line.Length - 1))
                    {
                        // A duplicated key keeps its first value; later lines with the same key
                        // are ignored.
                        if ((Dic.ContainsKey(line.Substring(0, index)) == false))
                        {
                            Dic.Add(line.Substring(0, index), line.Substring(index + 1, line.Length - index - 1));
                        }
                    }
                }

                file.Close();

            }
            catch
            {
                // Any read error leaves the language with no entries and reports failure so the
                // caller does not add it to LanguageList.
                Dic.Clear();
                return false;
            }
            return true;
        }

    }

    internal static class Translations
    {

        /// <summary>
        /// Shared current language read by Get, SetText and Translate; null until a matching
        /// language is selected.
        /// </summary>
        private static Language CurLang = null;


        public static event FormTranslatedDelegate FormTranslated; // Form Translated event

        public static List<Language> LanguageList = new List<Language>();

        //
        // Current running language
        //
        public static Language CurrentLanguage
        {

            get { return CurLang; }
            set
            {
                // Null assignments are ignored, so once a language is set this property cannot
                // clear it.
                if (CurLang == value)
                    return;

                if (value == null)
                    return;

                CurLang = value;
            }
        }
        /// <summary>
        ///  Choosing a new language (title in the form: translation.Language.cst)  for the interface.
        ///  No action occurs if the new language isn't supported.
        /// </summary>
        /// <param name="language"></param>
        /// 
        public static void SetCurrentLanguage(string language)
        {
            // Picks the first language with exactly this name; an unknown name leaves the current
            // language unchanged.
            foreach (Language lang in LanguageList)
            {
                if (lang.Name == language)
                {
                    CurLang = lang;
                    return;
                }
            }
        }


        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI; UriBuilder plus unescaping turns it into a local path,
                // so a folder with spaces comes back with real spaces rather than %20.
                string codeBase = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }




        public static string SearchForLanguageSetFile()
        {
            string assemblyFolder = AssemblyDirectory;
            string startupPath = Application.StartupPath;

            DirectoryInfo TheDirInfo = new DirectoryInfo(assemblyFolder);

            // Returns the text after "SetLanguage:" on the first line that has it in the first
            // .csts file holding such a line, or null if none does.
            FileInfo[] Files = TheDirInfo.GetFiles("*.csts");

            foreach (FileInfo TheFile in Files)
            {
                if (TheFile.Extension == ".csts")
                {
                    string line;
                    StreamReader file = new System.IO.StreamReader(TheFile.FullName);
                    while ((line = file.ReadLine()) != null)
                    {
                        string pattern = "SetLanguage:";
                        int index = line.IndexOf(pattern);

                        // The pattern may sit anywhere in the line, but there must be at least one
                        // character after it, so "SetLanguage:" alone is skipped.
                        if (index != -1 && (index + pattern.Length < line.Length))
                        {
                            string controllerString = line.Substring(index + pattern.Length, line.Length - index - pattern.Length);
                            file.Close();
                            return controllerString;
                        }
                    }
                    file.Close();
                }
            }
            return null;

        }
        public static List<Language> SearchTranslationFiles()
        {

            // Rebuilds the list from scratch each call; the current language is not cleared, so it
            // keeps its old object if no file loads.
            LanguageList.Clear();

            string assemblyFolder = AssemblyDirectory;
            string startupPath = Application.StartupPath;

            DirectoryInfo TheDirInfo = new DirectoryInfo(assemblyFolder);

            FileInfo[] Files = TheDirInfo.GetFiles("*.cst");
            Language lang;
            foreach (FileInfo TheFile in Files)
            {
                // A three-character extension in GetFiles also matches longer extensions that
                // begin with it, so this exact check keeps the .csts setting files out.
                if (TheFile.Extension == ".cst")
                {
                    lang = new Language();
                    if (lang.LoadFile(TheFile.FullName))
                    {
                        LanguageList.Add(lang);

                        // sets the language as the last one loaded by default

                        SetCurrentLanguage(lang.Name);
                    }

                }
            }

            // now set the language back to English by default.

            SetCurrentLanguage("English");

            string controllerPath = SearchForLanguageSetFile();

            if (controllerPath != null)
            {
                SetCurrentLanguage(controllerPath);
                return LanguageList;
            }

            return LanguageList;
        }
        public static void Translate(Form f)
        {
            if (CurLang == null)
                return;

            List<Control> ControlList = FormsCollection.GetAllFormControls(f);

            foreach (Control c in ControlList)
            {
                // GetAllFormControls only returns controls whose Tag is non-null, so ToString is
                // safe here and for the menu items below.
                SetText(c, c.Tag.ToString());
            }

            foreach (ToolStripMenuItem ms in FormsCollection.ToolStripMenuItemList)
            {
                SetText(ms, ms.Tag.ToString());
            }


            foreach (ToolStripItem ms in FormsCollection.ToolStripItemList)
            {
                if (ms.Tag != null)
                    SetText(ms, ms.Tag.ToString());
            }

            // Run User events after....

            if (FormTranslated != null)
                FormTranslated(f);
        }

        //
        // For getting controller object tag translations
        public static string Get(object tag)
        {
            if (tag == null)
                return (string.Empty);
            if (tag.ToString() == null)
                return (string.Empty);

            return Get(tag.ToString());
        }
        /// <summary>
        /// Returns the current language's text, else the English text, else empty; the result is
        /// never null.
        /// </summary>
        public static string Get(string tag)
        {
            if (CurLang == null)
                return (string.Empty);

            string translation = CurLang.GetTranslation(tag);

            if (translation == null)
            {
                translation = GetEnglish(tag);
            }
            if (translation != null)
                return (translation);

            return (string.Empty);

        }
        /// <summary>
        /// Returns empty text when no English language is loaded, and otherwise English's
        /// GetTranslation result, which is empty for a missing key.
        /// </summary>
        public static string GetEnglish(string tag)
        {
            foreach (Language lang in LanguageList)
            {
                if (lang.Name == "English")
                {
                    return lang.GetTranslation(tag);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Translates a literal English string: with English "OK:Accept" and Spanish "OK:Aceptar"
        /// current, "Accept" finds key OK and returns "Aceptar". The input comes back unchanged
        /// when English is not loaded, the text is unknown, or the translation is empty.
        /// </summary>
        public static string GetFromEnglish(string englishName)
        {
            foreach (Language lang in LanguageList)
            {
                if (lang.Name == "English")
                {
                    string translation = lang.GetKey(englishName);
                    if (translation != null)
                    {
                        string traduction = Get("T_" + translation);
                        if (traduction == null)
                            return englishName;
                        if (traduction == string.Empty)
                            return englishName;
                        return traduction;
                    }
                    else
                        return englishName;
                }
            }
            return englishName;
        }

        // Set the translation of the controller string

        public static void SetText(System.Windows.Forms.Control container, string tag)
        {
            // Empty translations are not applied, so a control keeps its designer text when
            // neither language has the tag.
            if (CurLang == null)
                return;

            string translation = CurLang.GetTranslation(tag);

            if (translation == null)
            {
                translation = GetEnglish(tag); ;
            }

            if (translation != null && translation != string.Empty)
                container.Text = translation;
        }
        /// <summary>
        /// Separate overloads exist because tool strip items are not Controls; ToolStripMenuItem
        /// arguments bind here as the more specific type.
        /// </summary>
        public static void SetText(System.Windows.Forms.ToolStripMenuItem container, string tag)
        {
            if (CurLang == null)
                return;

            string translation = CurLang.GetTranslation(tag);

            if (translation == null)
            {
                translation = GetEnglish(tag); ;
            }

            if (translation != null && translation != string.Empty)
                container.Text = translation;
        }

        public static void SetText(System.Windows.Forms.ToolStripItem container, string tag)
        {

            if (CurLang == null)
                return;

            string translation = CurLang.GetTranslation(tag);

            if (translation == null)
            {
                translation = GetEnglish(tag); ;
            }

            if (translation != null && translation != string.Empty)
                container.Text = translation;
        }



    }



    public static class FormsCollection
    {
        /// <summary>
        /// Forms registered for translation; TranslateAll walks this list after a language change.
        /// </summary>
        public static List<Form> Forms = new List<Form>();
        /// <summary>
        /// Shared scratch list refilled by every GetAllFormControls call; the list it returns is
        /// this same instance, so its contents change on the next call.
        /// </summary>
        private static List<Control> ControlList = new List<Control>();
        public static List<ToolStripMenuItem> ToolStripMenuItemList = new List<ToolStripMenuItem>();
        public static List<ToolStripItem> ToolStripItemList = new List<ToolStripItem>();

        public static void Add(Form FormObject)
        {
            // A form already registered is neither added again nor retranslated here.
            if (Forms.Contains(FormObject))
                return;

            Forms.Add(FormObject);
            ControlList.Add(FormObject);

            Translations.Translate(FormObject);

        }
        public static void Remove(Form FormObject)
        {
            Forms.Remove(FormObject);
        }

        public static void TranslateAll()
        {
            foreach (Form f in Forms)
            {
                Translations.Translate(f);
            }
        }

        public static List<Control> GetAllFormControls(Form f)
        {
            // Clearing first means the three lists hold only this form's items when Translate
            // reads them.
            ControlList.Clear();
            ToolStripMenuItemList.Clear();
            ToolStripItemList.Clear();

            GetAllControls(f);

            // The form itself is added last when tagged, so its caption is translated too.
            if (f.Tag != null && f.Tag.ToString() != string.Empty)
            {
                ControlList.Add(f);
            }

            return ControlList;
        }

        private static void GetAllControls(Control container)
        {
            // MenuStrip is tested before ToolStrip because it derives from ToolStrip and would
            // otherwise lose its nested drop-down items.
            if (container is MenuStrip)
            {
                GetMenuItems((MenuStrip)container);
            }
            else if (container is ToolStrip)
            {
                // Only the strip's direct items are collected; drop-downs under tool strip buttons
                // are not searched.
                foreach (ToolStripItem item in ((ToolStrip)container).Items)
                {
                    if (item.Tag != null && item.Tag.ToString() != string.Empty)
                        ToolStripItemList.Add(item);
                }
            }
            else
            {
                foreach (Control c in container.Controls)
                {
                    // Children are searched whatever their type, so tagged controls inside
                    // untranslated containers such as panels are still found; only the listed
                    // control types are collected themselves.
                    GetAllControls(c);

                    if ((c.Tag != null && c.Tag.ToString() != string.Empty) && (c is TextBox || c is Button || c is GroupBox
                    || c is Label || c is CheckBox || c is RadioButton))
                    {
                        ControlList.Add(c);
                    }
                }
            }

        }
        public static void GetMenuItems(MenuStrip menuStrip)
        {
            // Only top-level ToolStripMenuItems are searched; separators and other item types on
            // the menu strip are skipped, as in the drop-downs.
            foreach (ToolStripMenuItem item in menuStrip.Items.OfType<ToolStripMenuItem>())
            {
                // recurse
                GetMenuItems(item);

                if (item.Tag != null && item.Tag.ToString() != string.Empty)
                    ToolStripMenuItemList.Add(item);
            }
        }

        /// <summary>
        /// Walks drop-downs depth first, adding children before their parent; separators and other
        /// non-menu items are skipped.
        /// </summary>
        private static void GetMenuItems(ToolStripMenuItem item)
        {
            foreach (ToolStripItem subItem in item.DropDownItems)
            {

                if (subItem is ToolStripMenuItem)
                {
                    // recurse
                    GetMenuItems((ToolStripMenuItem)subItem);

                    if (subItem.Tag != null && subItem.Tag.ToString() != string.Empty)
                        ToolStripMenuItemList.Add((ToolStripMenuItem)subItem);
                }

            }
        }
    }

    /// <summary>
    /// Signature of the FormTranslated event raised at the end of Translate with the form just
    /// translated.
    /// </summary>
    public delegate void FormTranslatedDelegate(Form f);

}
