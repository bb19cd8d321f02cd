/*
 * Builds the main window: it creates the Engine, searches for translation files and builds a
 * Camera menu and a View menu whose items each carry a Tag string. The window registers itself in
 * FormsCollection, then creates a Workspace and a PluginLoader. The loader gets a CameraControl
 * over the same Engine and loads plug-ins from a Plugins folder next to the executable. The camera
 * control panel is created on first use and reused afterwards. Closing the window shuts down the
 * plug-ins, night vision and the Engine, in that order.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CSEngine;

namespace CameraStudio
{
    /// <summary>The main window: the Engine, the translations, the plug-ins and the menus that open the other windows.</summary>
    public class FormCameraStudio : Form
    {
        public MenuStrip menuStrip1;
        public Engine EG;
        public PluginLoader PL;
        public FormCameraControl CameraControlPanel;
        public Workspace WorkspaceProvider;
        ToolStripMenuItem NightVisionItem;

        public FormCameraStudio()
        {
            EG = new Engine();
            Translations.SearchTranslationFiles();

            menuStrip1 = new MenuStrip();
            ToolStripMenuItem camera = new ToolStripMenuItem("Camera") { Tag = "T_0101" };
            camera.DropDownItems.Add(new ToolStripMenuItem("Camera control", null, (s, e) => ShowCameraControl()) { Tag = "T_0001" });
            camera.DropDownItems.Add(new ToolStripMenuItem("Upgrade Firmware", null, (s, e) => ShowUpgradeFirmware()) { Tag = "T_0140" });
            ToolStripMenuItem view = new ToolStripMenuItem("View") { Tag = "T_0102" };
            NightVisionItem = new ToolStripMenuItem("Night vision", null, (s, e) => SwitchNightVision()) { Tag = "T_0103" };
            view.DropDownItems.Add(NightVisionItem);
            menuStrip1.Items.Add(camera);
            menuStrip1.Items.Add(view);
            MainMenuStrip = menuStrip1;
            Controls.Add(menuStrip1);
            Icon = Properties.Resources.IconOrion;
            Text = "Camera Studio";
            Tag = "T_0100";
            Width = 800;
            Height = 600;
            // Registering here puts this window in the set that SwitchNightVision refreshes.
            FormsCollection.Add(this);

            WorkspaceProvider = new Workspace(this);
            // Plug-ins receive a CameraControl wrapping this same EG, so they and the menus drive
            // one camera.
            PL = new PluginLoader(WorkspaceProvider, new CameraControl(EG));
            PL.LoadPlugins(Path.Combine(Application.StartupPath, "Plugins"));
            // PL.Close runs before EG.Clean, so plug-ins are closed while the Engine they share
            // has not yet been cleaned.
            FormClosed += (s, e) =>
            {
                PL.Close();
                NightVision.LeaveNightVision();
                EG.Clean();
            };
        }

        public void ShowCameraControl()
        {
            // Only the first call builds and wires the panel. FormHidden calls Hide rather than
            // closing, so later calls show the same instance again.
            if (CameraControlPanel == null)
            {
                FormCameraControl panel = new FormCameraControl(EG);
                // Returns the connection state after the attempt, so the panel sees whether
                // Connect or Disconnect actually took effect.
                panel.ConnectionStatusChanged += connect =>
                {
                    if (connect) EG.Camera.Connect(); else EG.Camera.Disconnect();
                    return EG.Camera.IsConnected();
                };
                panel.ADCParametersChanged += EG.ChangeADCParameters;
                panel.CoolingChanged += EG.CoolingChange;
                // The value is cast to ushort, so values above 65535 wrap.
                panel.DutyCycleChanged += value => EG.Camera.SetCoolingDutyCycle((ushort)value);
                panel.OverScanChanged += EG.Camera.ChangeOverscan;
                panel.FastReadoutChanged += EG.Camera.SetFastReadout;
                panel.FormHidden += panel.Hide;
                CameraControlPanel = panel;
            }
            // A DockPanel refuses to dock without a theme, so the panel floats as a tool window.
            ((Form)CameraControlPanel).Show(this);
        }

        public void ShowUpgradeFirmware()
        {
            using (FormUpgradeFirmware f = new FormUpgradeFirmware(EG, PL))
            {
                // True only when the Engine has no connection but CameraAccessUtils.PingCamera
                // still gets a reply.
                f.AlreadyInProgrammingMode = !EG.Camera.IsConnected() && CameraAccessUtils.PingCamera();
                f.ShowDialog(this);
            }
        }

        public void SwitchNightVision()
        {
            if (NightVision.IsNightVisionOn)
                NightVision.LeaveNightVision();
            else
                NightVision.EnterNightVision();
            // The menu check and the NVStatusChanged notification both use the state after the
            // toggle. The event is raised only when it has subscribers.
            NightVisionItem.Checked = NightVision.IsNightVisionOn;
            if (NightVision.NVStatusChanged != null) NightVision.NVStatusChanged(NightVision.IsNightVisionOn);
            // ToArray takes a snapshot, so forms added or removed during a Refresh do not break
            // the loop.
            foreach (Form f in FormsCollection.Forms.ToArray())
                f.Refresh();
        }
    }

    static class Program
    {
        /// <summary>
        /// Windows Forms requires the UI thread to be single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new FormCameraStudio());
        }
    }
}
