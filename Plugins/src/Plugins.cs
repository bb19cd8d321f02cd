/*
 * Defines the contracts between a host and its plugins. Each plugin gets an ILoader in Initialize
 * and asks it, by Type, for providers such as a workspace with menus or a camera control.
 */
using System;

namespace Plugins
{
    #region EventArgs
    public class MenuClickEventArgs : EventArgs
    {
        public string Menu;
        public string MenuItem;
        public MenuClickEventArgs(string menu, string menuItem)
        {
            Menu = menu;
            MenuItem = menuItem;
        }
    }
    #endregion


    public interface IPlugin
    {
        void Initialize(ILoader loader);
        void Show();
        void Hide();
        void Close();
        PluginType GetPluginType();
    }

    public enum PluginType { Generic, CameraTester }

    public interface IWorkspace : IProvider
    {
        void AddMenu(string menu);
        void AddMenuItem(string menu, string subitem);
        /// <summary>
        /// The event is typed with plain EventHandler, so a handler that wants the Menu and
        /// MenuItem values must cast its EventArgs to MenuClickEventArgs.
        /// </summary>
        event EventHandler OnMenuItemClick;
    }

    public delegate void GetNoiseDelegate(float noise);

    public interface ICameraControl : IProvider
    {

        void EnterProgrammingMode();

        string GetSerialNumber();

        string GetFirmwareVersion();

        int GetHardwareVersion();

        void GetCameraFlashValues(out int hardwareVersion, out int model, out string serialNr);

        bool IsColor();

        bool IsConnected();

        string GetModelDescription(int model);

        /// <summary>
        /// The reading is handed to the given callback rather than returned.
        /// </summary>
        void GetNoise(GetNoiseDelegate del);

        float GetTemperature();

        void TurnCoolingOn(bool on);

        void WriteToFlash(float hardwareVersion, int model);

        void ClearFlash();
    }

    public interface IProvider
    {
    }

    public interface ILoader
    {
        /// <summary>
        /// The result is typed as IProvider, so callers cast it to the interface they asked for.
        /// </summary>
        IProvider RequestProvider(Type providerType);
    }
}
