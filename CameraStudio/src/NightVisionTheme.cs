/*
 * Lists the Windows system colour indices that night vision recolours. It also gives a
 * NativeWindow subclass that paints a one-pixel border over a control. FlatControl subclasses a
 * control's window through Attach, lets the control paint as usual, then draws the frame rectangle
 * on top whenever night vision is on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CameraStudio
{
    /// <summary>The system colour indices that night vision changes, with their Windows values.</summary>
    public enum ThemesID
    {
        COLOR_SCROLLBAR = 0,
        COLOR_DESKTOP = 1,
        COLOR_ACTIVECAPTION = 2,
        COLOR_INACTIVECAPTION = 3,
        COLOR_MENU = 4,
        COLOR_WINDOW = 5,
        COLOR_WINDOWFRAME = 6,
        COLOR_MENUTEXT = 7,
        COLOR_WINDOWTEXT = 8,
        COLOR_CAPTIONTEXT = 9,
        COLOR_ACTIVEBORDER = 10,
        COLOR_INACTIVEBORDER = 11,
        COLOR_APPWORKSPACE = 12,
        COLOR_HIGHLIGHT = 13,
        COLOR_HIGHLIGHTTEXT = 14,
        COLOR_BTNFACE = 15,
        COLOR_BTNSHADOW = 16,
        COLOR_GRAYTEXT = 17,
        COLOR_BTNTEXT = 18,
        COLOR_INACTIVECAPTIONTEXT = 19,
        COLOR_BTNHILIGHT = 20,
        COLOR_3DDKSHADOW = 21,
        COLOR_3DLIGHT = 22,
        COLOR_INFOTEXT = 23,
        COLOR_INFOBK = 24,
        COLOR_HOTLIGHT = 26,
        COLOR_GRADIENTACTIVECAPTION = 27,
        COLOR_GRADIENTINACTIVECAPTION = 28,
        COLOR_MENUHILIGHT = 29,
        COLOR_MENUBAR = 30,
    }

    /// <summary>Draws a flat one-pixel border in the window frame colour over the control it is attached to, while night vision is on.</summary>
    public class FlatControl : NativeWindow
    {
        Control Target;

        public void Attach(Control c)
        {
            Target = c;
            if (c.IsHandleCreated)
                AssignHandle(c.Handle);
            // HandleCreated subclasses each new window the control gets, and HandleDestroyed
            // releases it, so the border follows the control's current handle.
            c.HandleCreated += (s, e) => AssignHandle(c.Handle);
            c.HandleDestroyed += (s, e) => ReleaseHandle();
        }

        protected override void WndProc(ref Message m)
        {
            // The control paints first, so the border drawn below lands on top of its own drawing.
            base.WndProc(ref m);
            const int WM_PAINT = 0x000F;
            // Width - 1 and Height - 1 are used because DrawRectangle with a one-pixel pen covers
            // one pixel more than its size. A 100×20 control gets its frame from (0,0) to (99,19).
            if (m.Msg == WM_PAINT && NightVision.IsNightVisionOn)
                using (Graphics g = Graphics.FromHwnd(Handle))
                using (Pen p = new Pen(SystemColors.WindowFrame))
                    g.DrawRectangle(p, 0, 0, Target.Width - 1, Target.Height - 1);
        }
    }
}
