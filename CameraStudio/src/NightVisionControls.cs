/*
 * Switches the Windows system colors to a dark night-vision palette and back, and provides
 * WinForms control subclasses that restyle themselves to match. NightVision keeps a static list of
 * NVItem entries, each pairing a system color index with a replacement color. EnterNightVision
 * builds that list on first use, saves each live color into OldColor and applies every replacement
 * in one SetSysColors call; LeaveNightVision writes the saved colors back. The controls read the
 * shared IsNightVisionOn flag on each paint and set FlatStyle, ForeColor or BackColor, or draw
 * their own borders, from SystemColors, which show whichever palette is active. StateObject groups
 * a 256-byte buffer, a StringBuilder and a socket into one object.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

namespace CameraStudio
{
    #region Supportive Classes
    /// <summary>
    /// One system color slot: ID is the index passed to GetSysColor and SetSysColors, Color is what
    /// night vision applies, and OldColor is what gets restored.
    /// </summary>
    public class NVItem
    {
        public Color Color = Color.FromArgb(255, 0, 0, 200);
        /// <summary>
        /// Stays Black until EnterNightVision overwrites it with the live system color.
        /// </summary>
        public Color OldColor = Color.Black;
        public ThemesID ID;

        /// <summary>
        /// Keeps the default Color, ARGB (0,0,200).
        /// </summary>
        public NVItem(ThemesID id)
        {
            this.ID = id;
          
        }
        public NVItem(ThemesID id, Color c)
        {
            this.ID = id;
            this.Color = c;
        }
    }
    #endregion

    #region Main Class NightVision
    public static class NightVision
    {
        public delegate void NVStatusChangedDelegate(bool entered);
        public static NVStatusChangedDelegate NVStatusChanged;
        /// <summary>
        /// GetSysColor and SetSysColors use the Win32 COLORREF layout 0x00BBGGRR, with red in the
        /// low byte, while Color.ToArgb packs 0xAARRGGBB; the conversions below move these bits
        /// across unchanged.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetSysColor(int Index);
        [DllImport("user32.dll")]
        static extern bool SetSysColors(int cElements, int[] lpaElements, int[] RgbValues);

        public static bool IsNightVisionOn = false;
        /// <summary>
        /// Filled once by Init; its order fixes the index pairing of the parallel elements and
        /// colors arrays built in both methods below.
        /// </summary>
        private static List<NVItem> Elements = new List<NVItem>();
        private static bool IsInitialized = false;
        /// <summary>
        /// Appends about thirty entries with no duplicate check, so EnterNightVision calls it only
        /// once, behind IsInitialized.
        /// </summary>
        private static void Init()
        {
            Elements.Add(new NVItem(ThemesID.COLOR_WINDOW));
            Elements.Add(new NVItem(ThemesID.COLOR_WINDOWFRAME, Color.FromArgb(255, 0, 0, 130)));
            Elements.Add(new NVItem(ThemesID.COLOR_WINDOWTEXT, Color.Black));
            Elements.Add(new NVItem(ThemesID.COLOR_APPWORKSPACE));
            Elements.Add(new NVItem(ThemesID.COLOR_DESKTOP));
            Elements.Add(new NVItem(ThemesID.COLOR_ACTIVEBORDER, Color.Black));
            Elements.Add(new NVItem(ThemesID.COLOR_INACTIVEBORDER, Color.FromArgb(255, 0, 0, 130)));
            Elements.Add(new NVItem(ThemesID.COLOR_SCROLLBAR));
            Elements.Add(new NVItem(ThemesID.COLOR_BTNFACE));
            Elements.Add(new NVItem(ThemesID.COLOR_BTNTEXT, Color.Black));
            Elements.Add(new NVItem(ThemesID.COLOR_BTNHILIGHT));
            Elements.Add(new NVItem(ThemesID.COLOR_BTNSHADOW, Color.Black));
            Elements.Add(new NVItem(ThemesID.COLOR_3DDKSHADOW));
            Elements.Add(new NVItem(ThemesID.COLOR_3DLIGHT));
            Elements.Add(new NVItem(ThemesID.COLOR_MENUHILIGHT, Color.FromArgb(255, 80, 80, 80)));
            Elements.Add(new NVItem(ThemesID.COLOR_MENUTEXT, Color.Black));
            Elements.Add(new NVItem(ThemesID.COLOR_INFOTEXT, Color.Black));
            Elements.Add(new NVItem(ThemesID.COLOR_INFOBK, Color.FromArgb(255, 80, 80, 80)));
            Elements.Add(new NVItem(ThemesID.COLOR_MENUBAR));
            Elements.Add(new NVItem(ThemesID.COLOR_MENU));
            Elements.Add(new NVItem(ThemesID.COLOR_CAPTIONTEXT, Color.Black));
            Elements.Add(new NVItem(ThemesID.COLOR_INACTIVECAPTIONTEXT, Color.FromArgb(255, 80, 80, 80)));
            Elements.Add(new NVItem(ThemesID.COLOR_ACTIVECAPTION, Color.Blue));
            Elements.Add(new NVItem(ThemesID.COLOR_INACTIVECAPTION));
            Elements.Add(new NVItem(ThemesID.COLOR_GRADIENTACTIVECAPTION, Color.Black));
            Elements.Add(new NVItem(ThemesID.COLOR_GRADIENTINACTIVECAPTION));
            Elements.Add(new NVItem(ThemesID.COLOR_GRAYTEXT, Color.FromArgb(255, 60, 60, 60)));
            Elements.Add(new NVItem(ThemesID.COLOR_HIGHLIGHT, Color.FromArgb(255, 0, 0, 240)));
            Elements.Add(new NVItem(ThemesID.COLOR_HIGHLIGHTTEXT, Color.Black));
            Elements.Add(new NVItem(ThemesID.COLOR_HOTLIGHT, Color.BlueViolet));
        }

        /// <summary>
        /// Each call re-reads the live colors into OldColor, so LeaveNightVision restores whatever
        /// was on screen at the most recent call.
        /// </summary>
        public static void EnterNightVision()
        {
            if (!IsInitialized)
            {
                Init();
                IsInitialized = true;
            }
            int[] elements = new int[Elements.Count];
            int[] colors = new int[Elements.Count];

            int i = 0;
            foreach (NVItem item in Elements)
            {
                // Color.FromArgb(int) stores the raw COLORREF bits with alpha 0; masking with
                // 0x00FFFFFF in LeaveNightVision recovers exactly the value read here.
                item.OldColor = Color.FromArgb(GetSysColor((int)item.ID));
                elements[i] = (int)item.ID;
                // The masked 0x00RRGGBB value is read by Windows as 0x00BBGGRR, so blue and red
                // swap: Color.FromArgb(255,0,0,200) reaches the screen as red 200, and BlueViolet
                // (138,43,226) becomes red 226, green 43, blue 138; the grays (80,80,80) and
                // (60,60,60) are unchanged.
                colors[i] = item.Color.ToArgb() & 0x00FFFFFF;
                i++;
            }

            // One call changes every listed system color at once, for all applications, not just
            // this process.
            SetSysColors(Elements.Count, elements, colors);
            IsNightVisionOn = true;
        }

        /// <summary>
        /// Returns early while night vision is off, so calling it before any EnterNightVision does
        /// nothing.
        /// </summary>
        public static void LeaveNightVision()
        {
            if (!IsNightVisionOn) return;
            int[] elements = new int[Elements.Count];
            int[] colors = new int[Elements.Count];

            int i = 0;
            foreach (NVItem item in Elements)
            {
                elements[i] = (int)item.ID;
                colors[i] = item.OldColor.ToArgb() & 0x00FFFFFF;
                i++;
            }

            SetSysColors(Elements.Count, elements, colors);
            IsNightVisionOn = false;
        }

    }
    #endregion

    #region Other Classes Supporting Night Vision
    /// <summary>
    /// Sets its style from the night-vision flag on every paint; each property is compared before
    /// assigning because an assignment asks the control to repaint.
    /// </summary>
    public class NVButton : Button
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            if (NightVision.IsNightVisionOn)
            {
                if (FlatStyle != FlatStyle.Flat)
                    FlatStyle = FlatStyle.Flat;

                // Disabled buttons take InactiveCaptionText, gray (80,80,80) in the night palette,
                // and enabled ones WindowText, set to black by Init.
                if (!Enabled && ForeColor != SystemColors.InactiveCaptionText)
                    ForeColor = SystemColors.InactiveCaptionText;

                if (Enabled && ForeColor != SystemColors.WindowText)
                    ForeColor = SystemColors.WindowText;

                base.OnPaint(e);
            }
            else
            {
                // In normal mode the style is forced back to Standard, so a FlatStyle chosen
                // beforehand is not kept.
                if (FlatStyle != FlatStyle.Standard)
                    FlatStyle = FlatStyle.Standard;

                if (ForeColor != SystemColors.WindowText)
                    ForeColor = SystemColors.WindowText;

                base.OnPaint(e);
            }
        }
    }

    /// <summary>
    /// Same rules as NVButton: flat with palette-based text colors at night, Standard style and
    /// WindowText otherwise.
    /// </summary>
    public class NVRadioButton : RadioButton
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            if (NightVision.IsNightVisionOn)
            {
                if (FlatStyle != FlatStyle.Flat)
                    FlatStyle = FlatStyle.Flat;

                if (!Enabled && ForeColor != SystemColors.InactiveCaptionText)
                    ForeColor = SystemColors.InactiveCaptionText;

                if (Enabled && ForeColor != SystemColors.WindowText)
                    ForeColor = SystemColors.WindowText;

                base.OnPaint(e);
            }
            else
            {
                if (FlatStyle != FlatStyle.Standard)
                    FlatStyle = FlatStyle.Standard;

                if (ForeColor != SystemColors.WindowText)
                    ForeColor = SystemColors.WindowText;

                base.OnPaint(e);
            }
        }
    }

    /// <summary>
    /// Changes only ForeColor, using the same enabled and disabled colors as NVButton.
    /// </summary>
    public class NVTrackBar : TrackBar
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            if (NightVision.IsNightVisionOn)
            {
                if (!Enabled && ForeColor != SystemColors.InactiveCaptionText)
                    ForeColor = SystemColors.InactiveCaptionText;

                if (Enabled && ForeColor != SystemColors.WindowText)
                    ForeColor = SystemColors.WindowText;

                base.OnPaint(e);
            }
            else
            {
                if (ForeColor != SystemColors.WindowText)
                    ForeColor = SystemColors.WindowText;
                base.OnPaint(e);
            }
        }
    }

    /// <summary>
    /// Only switches between Flat at night and Standard otherwise; text colors are left as they
    /// are.
    /// </summary>
    public class NVCheckBox : CheckBox
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            if (NightVision.IsNightVisionOn)
            {
                if (FlatStyle != FlatStyle.Flat)
                    FlatStyle = FlatStyle.Flat;

                base.OnPaint(e);
            }
            else
            {
                if (FlatStyle != FlatStyle.Standard)
                    FlatStyle = FlatStyle.Standard;

                base.OnPaint(e);
            }
        }
    }

    /// <summary>
    /// At night the whole box is drawn here and the base paint is skipped: a frame in
    /// InactiveBorder, then a Window-colored patch over its top edge behind the caption, then the
    /// caption in black whatever ForeColor is.
    /// </summary>
    public class NVGroupBox : GroupBox
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            if (NightVision.IsNightVisionOn)
            {
                Pen p = new Pen(SystemColors.InactiveBorder);
                e.Graphics.Clear(SystemColors.Control);
                // The frame starts at y = 6 so the caption row crosses its top edge; for a 200x100
                // box it runs from (1,6) to (199,98), since DrawRectangle covers width + 1 pixels.
                Rectangle r = new Rectangle(1, 6, this.Size.Width - 2, this.Size.Height - 8);
                SizeF size = e.Graphics.MeasureString(this.Text, this.Font);

                e.Graphics.DrawRectangle(p, r);
                p.Dispose();
                 // The patch is as large as the measured caption, hiding the frame line under the
                 // text.
                 e.Graphics.FillRectangle(SystemBrushes.Window, new RectangleF(6, 0, size.Width, size.Height)); 
                e.Graphics.DrawString(this.Text, this.Font, Brushes.Black, 6, 0);
            } 
            else
                base.OnPaint(e);
        }
    }

    /// <summary>
    /// At night the edit area gets the Highlight background and the code paints its own arrows on
    /// Controls[0], the child it treats as the spin-button strip.
    /// </summary>
    public class NVNumericUpDown : NumericUpDown
    {
        /// <summary>
        /// Ensures the Paint handler is added to Controls[0] only once; it stays attached
        /// afterwards and checks the night-vision flag itself.
        /// </summary>
        private bool hasSubscrived = false;
        protected override void OnPaint(PaintEventArgs pe)
        {
            if (NightVision.IsNightVisionOn)
            {
                if (this.Enabled)
                {
                    if (BackColor != SystemColors.Highlight) BackColor = SystemColors.Highlight;
                }
                else
                {
                    if (BackColor != SystemColors.ButtonFace) BackColor = SystemColors.ButtonFace;
                }

                if (Controls[0].BackColor != SystemColors.ButtonFace) Controls[0].BackColor = SystemColors.ButtonFace;
                if (!hasSubscrived)
                {
                    hasSubscrived = true;
                    Controls[0].Paint += new PaintEventHandler(NVNumericUpDown_Paint);
                }
                base.OnPaint(pe);

                // Drawn after base.OnPaint so the InactiveBorder frame lies on top of the base
                // painting.
                Pen p = new Pen(SystemColors.InactiveBorder);
                Rectangle r = new Rectangle(0, 0, this.Size.Width, this.Size.Height);
                pe.Graphics.DrawRectangle(p, r);
                p.Dispose();
            }
            else
            {
                if (BackColor != SystemColors.Control) BackColor = SystemColors.Control;
                base.OnPaint(pe);
            }
        }

        /// <summary>
        /// Handles Paint of Controls[0], but takes its sizes from this control's ClientSize: the
        /// arrows are 16 pixels wide and each half the height, rounded down.
        /// </summary>
        void NVNumericUpDown_Paint(object sender, PaintEventArgs e)
        {
            if (NightVision.IsNightVisionOn)
            {
                // Paint the background
                e.Graphics.Clear(SystemColors.Control);

                // Get the size of each button
                int ButtonHeight = this.ClientSize.Height / 2;

                ButtonState TopButton = ButtonState.Normal;
                ButtonState BottomButton = ButtonState.Normal;

                // while we are here, determine if a button should
                // be painted as pressed or depressed
                Point cPoint = new Point();
                if (this.Enabled)
                {
                    // The pressed state comes from the live mouse position relative to the child's
                    // screen origin, only while the left button is down: with a client height of
                    // 20, Y = 5 or Y = 10 marks the top arrow and Y = 15 the bottom one, since the
                    // bottom needs Y > 10; X must be at least 1.
                    if (Control.MouseButtons == MouseButtons.Left)
                    {
                        Point myPoint = Controls[0].PointToScreen(new Point(0, 0));
                        cPoint.X = Control.MousePosition.X - myPoint.X;
                        cPoint.Y = Control.MousePosition.Y - myPoint.Y;

                        if (cPoint.X > 0 && cPoint.X <= this.ClientSize.Width)
                        {
                            if (cPoint.Y > ButtonHeight && cPoint.Y < this.ClientSize.Height)
                                BottomButton = ButtonState.Pushed;
                            else if (cPoint.Y >= 0)
                                TopButton = ButtonState.Pushed;
                        }
                    }
                }
                else
                {
                    TopButton = ButtonState.Inactive;
                    BottomButton = ButtonState.Inactive;
                }
                // Draw the top button
                ControlPaint.DrawScrollButton(e.Graphics, new Rectangle(0, 0, 16, ButtonHeight),
                    ScrollButton.Up, TopButton);

                // Draw the bottom button
                ControlPaint.DrawScrollButton(e.Graphics, new Rectangle(0, ButtonHeight, 16, ButtonHeight),
                    ScrollButton.Down, BottomButton);

                // This only occurs when the height of the control is an odd integer
                if (ButtonHeight != (this.ClientSize.Height + 1) / 2)
                {
                    using (Pen p = new Pen(SystemColors.ButtonFace))
                    {
                        Rectangle rec = this.ClientRectangle;
                        e.Graphics.DrawLine(p, rec.Left, rec.Bottom - 1, rec.Right - 1, rec.Bottom - 1);
                    }
                }



            }
            else
            {
                base.OnPaint(e);
            }
        }
    }

    public class NVTextBox : TextBox
    {
        public NVTextBox()
        {
            // Repainting when visibility changes brings a box that was hidden during a mode switch
            // up to date.
            VisibleChanged +=new EventHandler(NVTextBox_VisibleChanged);
        }

        void NVTextBox_VisibleChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// Set when the Fixed3D border is swapped for FixedSingle at night and never cleared, so in
        /// normal mode the border goes back to Fixed3D on any paint where it differs.
        /// </summary>
        private bool BorderWas3DSingle;
        protected override void OnPaint(PaintEventArgs pe)
        {
            if (NightVision.IsNightVisionOn)
            {
                if (this.Enabled)
                {
                    if (BackColor != SystemColors.Highlight) BackColor = SystemColors.Highlight;
                }
                else
                {
                    if (BackColor != SystemColors.ButtonFace) BackColor = SystemColors.ButtonFace;
                }

                // The frame width only affects this paint: on the paint that swaps a Fixed3D
                // border the pen is 2 wide, and later paints see FixedSingle and use 5.
                int width = 5;

                if (BorderStyle == BorderStyle.Fixed3D)
                {
                    BorderStyle = BorderStyle.FixedSingle;
                    BorderWas3DSingle = true;
                    width = 2;
                }

                base.OnPaint(pe);

               
                Pen p = new Pen(SystemColors.InactiveBorder, width);
                Rectangle r = new Rectangle(0, 0, this.Size.Width, this.Size.Height);
                pe.Graphics.DrawRectangle(p, r);
                p.Dispose();
            }
            else
            {              
                if (BackColor != SystemColors.Control) BackColor = SystemColors.Control;

                if (BorderWas3DSingle && BorderStyle != BorderStyle.Fixed3D)
                    BorderStyle = BorderStyle.Fixed3D;

                base.OnPaint(pe);
            }
        }
    }

    /// <summary>
    /// Adds a FlatControl to itself the first time it is invalidated or its visibility changes
    /// while night vision is on; IsAttached keeps it to a single instance.
    /// </summary>
    public class NVComboBox : ComboBox
    {
        private bool IsAttached;
        private FlatControl FlatComboBox;

        public NVComboBox()
        {
            this.Invalidated += new InvalidateEventHandler(NVComboBox_Invalidated);
            VisibleChanged += new EventHandler(NVComboBox_VisibleChanged);
        }

        void NVComboBox_VisibleChanged(object sender, EventArgs e)
        {
            // Passes null for the event arguments, which the handler does not read.
            NVComboBox_Invalidated(sender, null);
        }

        void NVComboBox_Invalidated(object sender, InvalidateEventArgs e)
        {
            if (NightVision.IsNightVisionOn && !IsAttached)
            {
                FlatComboBox = new FlatControl();
                FlatComboBox.Attach(this);
                IsAttached = true;
            }
        }
    }

    public class NVToolStripComboBox : ToolStripComboBox
    {
        private bool IsAttached;
        private FlatControl FlatComboBox;

        /// <summary>
        /// Sends both visibility changes and paints to the same handler.
        /// </summary>
        public NVToolStripComboBox()
        {
            VisibleChanged += new EventHandler(NVComboBox_VisibleChanged);
            Paint += new PaintEventHandler(NVToolStripComboBox_Paint);
        }

        void NVToolStripComboBox_Paint(object sender, PaintEventArgs e)
        {
            NVComboBox_Invalidated(sender, null);
        }

        void NVComboBox_VisibleChanged(object sender, EventArgs e)
        {
            NVComboBox_Invalidated(sender, null);
        }

        void NVComboBox_Invalidated(object sender, InvalidateEventArgs e)
        {
        }
    }
    #endregion Other Classes Supporting Night Vision

    #region StateObject
        /// <summary>
        /// Groups a fixed 256-byte buffer, a StringBuilder and a socket into one object that can be
        /// handed around as a single value.
        /// </summary>
        public class StateObject
        {
            public const int BufferSize = 256;          
            public byte[] buffer = new byte[BufferSize];  
            public StringBuilder sb = new StringBuilder();  
            public System.Net.Sockets.Socket workSocket = null;
        }
    #endregion StateObject
}
