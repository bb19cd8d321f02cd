/*
 * Finds plug-ins by reflection and hosts them. LoadPlugins creates every concrete IPlugin type in
 * each DLL of a folder and calls Initialize with this loader. The plug-in then asks
 * RequestProvider for the workspace or the camera given at construction. Close shuts all loaded
 * plug-ins down and forgets them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Plugins;

namespace CameraStudio
{
    /// <summary>The ILoader handed to plug-ins: loads them from a folder and serves the workspace and the camera.</summary>
    public class PluginLoader : ILoader
    {
        readonly List<IPlugin> Loaded = new List<IPlugin>();
        readonly IWorkspace WorkspaceProvider;
        readonly ICameraControl CameraProvider;

        public PluginLoader(IWorkspace workspace, ICameraControl camera)
        {
            WorkspaceProvider = workspace;
            CameraProvider = camera;
        }

        /// <summary>Creates every IPlugin of the assemblies in the folder and initializes it with this loader.</summary>
        public void LoadPlugins(string folder)
        {
            if (!Directory.Exists(folder))
                return;
            // Only the top level of the folder is searched. If GetTypes throws for one DLL, the
            // later files are not loaded, but plug-ins created before stay in Loaded.
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
                foreach (Type t in Assembly.LoadFrom(file).GetTypes())
                    if (typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
                    {
                        IPlugin plugin = (IPlugin)Activator.CreateInstance(t);
                        Loaded.Add(plugin);
                        plugin.Initialize(this);
                    }
        }

        public IPlugin GetPlugin(PluginType type)
        {
            // Gives the first plug-in of that type in load order, or null when none matches.
            return Loaded.Find(p => p.GetPluginType() == type);
        }

        public IProvider RequestProvider(Type providerType)
        {
            if (providerType == typeof(IWorkspace))
                return WorkspaceProvider;
            if (providerType == typeof(ICameraControl))
                return CameraProvider;
            // Any other requested type gives null, which the plug-in's cast passes on unchanged.
            return null;
        }

        public void Close()
        {
            foreach (IPlugin p in Loaded)
                p.Close();
            Loaded.Clear();
        }
    }
}
