/*
 * Lets plugins add top-level menus and submenu entries to the host form's menu strip, and forwards
 * clicks on those entries to subscribers of OnMenuItemClick. Menus are looked up by their
 * displayed text, so a menu must be added before items can be placed under it.
 */
using System;
using Plugins;
using System.Windows.Forms;

namespace CameraStudio
{
    public class Workspace : IWorkspace
    {
        #region IWorkspace 成员

        FormCameraStudio F;
        public event System.EventHandler OnMenuItemClick;
        public Workspace(FormCameraStudio f)
        {
            this.F = f;
        }
        public void AddMenu(string menu)
        {
            // A repeated menu name is ignored rather than added twice.
            if (FindMenu(F.menuStrip1, menu) == null)
            {
                ToolStripMenuItem m = new ToolStripMenuItem();
                m.Text = menu;
                m.Tag = menu;
                F.menuStrip1.Items.Add(m);
            }
        }
        public void AddMenuItem(string menu, string subitem)
        {
            // If the parent menu was never added, the subitem is silently dropped.
            if (FindMenu(F.menuStrip1, menu) != null)
            {
                ToolStripMenuItem m = new ToolStripMenuItem();
                m.Text = subitem;
                m.Tag = subitem;
                m.Click += new System.EventHandler(item_Click);
                FindMenu(F.menuStrip1, menu).DropDownItems.Add(m);
            }
        }

        /// <summary>
        /// Searches top-level items only, matching Text exactly and case-sensitively, and returns
        /// the first match.
        /// </summary>
        ToolStripMenuItem FindMenu(MenuStrip parent, string text)
        {
            foreach (ToolStripMenuItem item in parent.Items)
            {
                if (item.Text == text)
                {
                    return item;
                }
            }
            return null;
        }
        void item_Click(object sender, EventArgs e)
        {
            ToolStripItem item = (ToolStripItem)sender;
            // Copying the delegate locally keeps it from becoming null between the check and the
            // call.
            System.EventHandler handler = OnMenuItemClick;
            if (item != null && handler != null)
            {
                // OwnerItem is the parent menu, so a click on "Capture" under "Tools" reports
                // ("Tools", "Capture").
                handler(this, new MenuClickEventArgs(item.OwnerItem.Text, item.Text));
            }
        }
        #endregion
    }
}
