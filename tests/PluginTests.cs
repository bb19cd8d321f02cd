/*
 * Opens the main window and checks what it offers plugins: the CameraTester plugin, provider
 * lookup, workspace menus, and CameraControl's noise series and flash calls. Start and Dispose,
 * from MainWindowTest, open and close the window. When RanElsewhere returns true the test has
 * already run and passed in Tests.exe, so it returns at once.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using CameraStudio;
using Plugins;
using Xunit;

namespace Tests
{
    public class PluginTests : MainWindowTest
    {
        /// <summary>
        /// Matches top-level menus by exact text; null when none matches.
        /// </summary>
        ToolStripMenuItem Menu(string text)
        {
            foreach (ToolStripMenuItem m in Main.menuStrip1.Items)
                if (m.Text == text) return m;
            return null;
        }

        [Fact]
        public void TheLoaderHandsAPluginTheWorkspaceAndTheCamera()
        {
            if (InProgram.RanElsewhere(GetType())) return;
            FormCameraStudio main = Start();
            IPlugin tester = main.PL.GetPlugin(PluginType.CameraTester);
            Assert.Equal("CameraTesterPlugin.CameraTester", tester.GetType().FullName);
            // The plugin's "Camera tester" menu holds five items.
            Assert.Equal(5, Menu("Camera tester").DropDownItems.Count);
            // IWorkspace resolves to the window's own WorkspaceProvider, and the ICameraControl
            // reports the engine camera's state.
            Assert.Same(main.WorkspaceProvider, main.PL.RequestProvider(typeof(IWorkspace)));
            ICameraControl camera = (ICameraControl)main.PL.RequestProvider(typeof(ICameraControl));
            main.EG.Camera.Connect();
            Assert.True(camera.IsConnected());
            Assert.Equal("OrionMono", camera.GetModelDescription(1));
        }

        [Fact]
        public void WorkspaceMenus()
        {
            FormCameraStudio main = Start();
            int menus = main.menuStrip1.Items.Count;
            // A second "Tools" adds no menu and an item for an unknown menu is dropped, so the bar
            // grows by one; clicking raises OnMenuItemClick with both texts.
            main.WorkspaceProvider.AddMenu("Tools");
            main.WorkspaceProvider.AddMenu("Tools");
            main.WorkspaceProvider.AddMenuItem("Tools", "Measure");
            main.WorkspaceProvider.AddMenuItem("Unknown", "Lost");
            Assert.Equal(menus + 1, main.menuStrip1.Items.Count);
            Assert.Single(Menu("Tools").DropDownItems);
            MenuClickEventArgs click = null;
            main.WorkspaceProvider.OnMenuItemClick += (s, e) => click = (MenuClickEventArgs)e;
            Menu("Tools").DropDownItems[0].PerformClick();
            Assert.Equal("Tools", click.Menu);
            Assert.Equal("Measure", click.MenuItem);
        }

        [Fact]
        public void GetNoiseIsTheMeanOfSixBiasFrames()
        {
            FormCameraStudio main = Start();
            main.EG.Camera.Connect();
            int frames = 0;
            // Six ExposureFinished events must precede the callback, which must arrive within 20
            // seconds with a value in 7..9.
            main.EG.ExposureFinished += (good, id, isNew) => frames++;
            ManualResetEvent done = new ManualResetEvent(false);
            float noise = 0;
            new CameraControl(main.EG).GetNoise(n => { noise = n; done.Set(); });
            Assert.True(done.WaitOne(20000));
            Assert.Equal(6, frames);
            Assert.InRange(noise, 7, 9);

            // The camera gone after the first frame: the series ends with -1.
            main.EG.ExposureFinished += (good, id, isNew) => main.EG.Camera.Disconnect();
            // The second handler adds to the counting one; resetting done makes the next wait see
            // only the new series.
            done.Reset();
            new CameraControl(main.EG).GetNoise(n => { noise = n; done.Set(); });
            Assert.True(done.WaitOne(5000));
            Assert.Equal(-1, noise);
        }

        [Fact]
        public void TheFlashIsWrittenReadAndCleared()
        {
            if (InProgram.RanElsewhere(GetType())) return;
            FormCameraStudio main = Start();
            main.EG.Camera.Connect();
            ICameraControl camera = new CameraControl(main.EG);
            // Hardware 42 and model 4 read back with a serial, and the engine camera reports 42;
            // after ClearFlash, reading throws with a fixed message.
            camera.WriteToFlash(42, 4);
            int hardware, model;
            string serial;
            camera.GetCameraFlashValues(out hardware, out model, out serial);
            Assert.Equal(new[] { 42, 4 }, new[] { hardware, model });
            Assert.Equal("SIM00001", serial);
            Assert.Equal(42, main.EG.Camera.GetHardwareVersion());
            camera.ClearFlash();
            Assert.Equal("Invalid flash Data", Assert.Throws<Exception>(() => camera.GetCameraFlashValues(out hardware, out model, out serial)).Message);
        }
    }
}
