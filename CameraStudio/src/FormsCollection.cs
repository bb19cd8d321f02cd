/*
 * Keeps a registry of open forms and collects the tagged controls and menu and tool strip items
 * that translation rewrites. Add registers a form and translates it at once, and TranslateAll
 * re-translates every registered form. GetAllFormControls walks one form and refills three shared
 * static lists, which Translations.Translate then reads. Each walk clears the lists, so their
 * contents only reflect the last form walked.
 */
namespace CameraStudio
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;


    public static class FormsCollection
    {
        public static List<Form> Forms = new List<Form>();
        /// <summary>
        /// Shared buffer that GetAllFormControls clears, refills and returns, so a caller holds the
        /// same list instance that the next walk overwrites.
        /// </summary>
        private static List<Control> ControlList = new List<Control>();
        public static List<ToolStripMenuItem> ToolStripMenuItemList = new List<ToolStripMenuItem>();
        public static List<ToolStripItem> ToolStripItemList = new List<ToolStripItem>();

		/// <summary>
		/// Adds a form to the collection, subsequent translations will affect added form
		/// </summary>
		/// <param name="FormObject"></param>
		public static void Add(Form FormObject)
		{
            // Duplicate adds return early, so a form is never listed or translated twice on
            // registration.
            if (Forms.Contains(FormObject))
                return;
			Forms.Add(FormObject);
			
            ControlList.Add(FormObject);
            // Translates immediately so a newly added form shows the current language without
            // waiting for TranslateAll.
            Translations.Translate(FormObject);
		}

		/// <summary>
		/// Removes the Form from the portable translator
		/// </summary>
		/// <param name="FormObject"></param>
		/// <remarks></remarks>
		public static void Remove(Form FormObject)
		{
			// Only drops the form from Forms, so later TranslateAll calls skip it.
			Forms.Remove(FormObject);
		}

        /// <summary>
        /// Translates all forms to current translatoin
        /// </summary>
        /// <remarks></remarks>
		public static void TranslateAll()
		{
			foreach (Form f in Forms)
				Translations.Translate(f);
		}

        public static List<Control> GetAllFormControls(Form f)
        {
            // All three lists are cleared first so items from a previously walked form do not leak
            // into this result.
            ControlList.Clear();
            ToolStripMenuItemList.Clear();
            ToolStripItemList.Clear();
            GetAllControls(f);
            // The form itself is added last, after its children, and only when its Tag has
            // non-empty text.
            if (f.Tag != null && f.Tag.ToString() != string.Empty)
                ControlList.Add(f);
            return ControlList;
        }

        private static void GetAllControls(Control container)
        {
            // MenuStrip must be tested before ToolStrip because MenuStrip derives from ToolStrip;
            // swapping the checks would skip nested drop-down items.
            if (container is MenuStrip)
            {
                GetMenuItems((MenuStrip)container);
                return; 
            }
            if (container is ToolStrip)
            {
                // Only top-level tool strip items are collected here; their drop-down items are
                // not walked.
                foreach (ToolStripItem item in ((ToolStrip)container).Items)
                    if (item.Tag != null && item.Tag.ToString() != string.Empty)
                        ToolStripItemList.Add(item);
                return;  
            }
            foreach (Control c in container.Controls)
            {
                // Recursing before the Tag check puts a control's descendants ahead of the control
                // itself in ControlList.
                GetAllControls(c);
                if (c.Tag != null && c.Tag.ToString() != string.Empty)
                    if (c is TextBox || c is Button || c is GroupBox || c is NVGroupBox || c is Label || c is CheckBox || c is RadioButton || c is NVRadioButton)
                        ControlList.Add(c);
            } 
        }

        public static void GetMenuItems(MenuStrip menuStrip)
        {
            foreach (ToolStripItem item in menuStrip.Items)
            {
                // Non-menu items such as separators are skipped entirely, together with anything
                // under them.
                if (item is ToolStripMenuItem)
                {
                    GetMenuItems((ToolStripMenuItem)item);
                    if (item.Tag != null && item.Tag.ToString() != string.Empty)
                        ToolStripMenuItemList.Add((ToolStripMenuItem)item);
                }

            }
        }

        /// <summary>
        /// Walks a menu item's drop-down depth first, adding each tagged sub-item after its own
        /// children.
        /// </summary>
        private static void GetMenuItems(ToolStripMenuItem item)
        {
            foreach (ToolStripItem subItem in item.DropDownItems)
            {
                if (subItem is ToolStripMenuItem)
                {
                    GetMenuItems((ToolStripMenuItem)subItem);
                    if (subItem.Tag != null && subItem.Tag.ToString() != string.Empty)
                        ToolStripMenuItemList.Add((ToolStripMenuItem)subItem);
                }
            }
        }
    }
}
