/*
 * A plug-in that, when initialized, fetches the workspace and camera services from the loader,
 * adds a menu with five items and routes clicks on that menu to Run. Run performs the chosen
 * camera query or flash write. It shows the result, or the message of any exception, in a message
 * box titled with the menu name.
 */
using System;
using System.Windows.Forms;
using Plugins;

namespace CameraTesterPlugin
{
    /// <summary>A camera tester plug-in: a menu whose items show what the camera service gives and write the flash values.</summary>
    public class CameraTester : IPlugin
    {
        public const string Menu = "Camera tester";
        IWorkspace Workspace;
        ICameraControl Camera;

        public void Initialize(ILoader loader)
        {
            Workspace = (IWorkspace)loader.RequestProvider(typeof(IWorkspace));
            Camera = (ICameraControl)loader.RequestProvider(typeof(ICameraControl));
            Workspace.AddMenu(Menu);
            foreach (string item in new[] { "Firmware version", "Flash values", "Noise", "Temperature", "Write flash" })
                Workspace.AddMenuItem(Menu, item);
            Workspace.OnMenuItemClick += (s, e) =>
            {
                MenuClickEventArgs click = (MenuClickEventArgs)e;
                // Clicks on other menus are ignored by comparing the menu name.
                if (click.Menu == Menu) Run(click.MenuItem);
            };
        }

        static void Report(string text)
        {
            MessageBox.Show(text, Menu);
        }

        public void Run(string item)
        {
            try
            {
                int hardware, model;
                string serial;
                // Item names must match the strings added in Initialize; an unknown name does
                // nothing.
                switch (item)
                {
                    case "Firmware version":
                        Report("Firmware " + Camera.GetFirmwareVersion() + ", hardware " + Camera.GetHardwareVersion() + ", serial " + Camera.GetSerialNumber());
                        break;
                    case "Flash values":
                        Camera.GetCameraFlashValues(out hardware, out model, out serial);
                        Report("Flash: " + Camera.GetModelDescription(model) + ", hardware " + hardware + ", serial " + serial);
                        break;
                    case "Noise":
                        // The noise arrives through a callback, and the report is shown from
                        // there.
                        Camera.GetNoise(noise => Report("Noise: " + noise.ToString("F2") + " ADU"));
                        break;
                    case "Temperature":
                        Report("Temperature: " + Camera.GetTemperature().ToString("F1") + " °C");
                        break;
                    case "Write flash":
                        // Writes model 2 for a colour camera and 1 otherwise, together with the
                        // hardware version read from the camera.
                        Camera.WriteToFlash(Camera.GetHardwareVersion(), Camera.IsColor() ? 2 : 1);
                        Report("Flash written");
                        break;
                }
            }
            catch (Exception x)
            {
                Report(item + ": " + x.Message);
            }
        }

        /// <summary>
        /// Behaves as a click on the firmware item.
        /// </summary>
        public void Show()
        {
            Run("Firmware version");
        }

        public void Hide() { }

        public void Close() { }

        public PluginType GetPluginType() { return PluginType.CameraTester; }
    }
}
