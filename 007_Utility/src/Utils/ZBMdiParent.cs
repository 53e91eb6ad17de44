/*
 * A form that, once made an MDI container, draws a background image, a configurable title text and
 * a "DEMO" mark on its MDI client area. Setting IsMdiContainer to true turns on double buffering
 * for the MDI client and attaches the background painter to its Paint event. The Red, Green and
 * Blue properties give the title colour used when Data.ini has no colour keys.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Security;
using System.Reflection;
using System.IO;

namespace Utils
{
    public class ZBMdiParent : Form
    {
        private Int32 _red;
        private Int32 _green;
        private Int32 _blue;

        /// <summary>
        /// Left empty, without a call to base.OnPaint, so the form draws nothing itself and
        /// handlers on the form's own Paint event are not raised.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
        }

        void MdiClient_Paint(object sender, PaintEventArgs e)
        {
            PaintBackground(e.Graphics);
        }

        /// <summary>
        /// Draws nothing at all when Fondo.jpg is missing from the application path.
        /// </summary>
        private void PaintBackground(Graphics g)
        {
            string appPath = IniFiles.AppPath;
            if (!File.Exists(appPath + "Fondo.jpg"))
            {
                return;
            }
            Rectangle r = ClientRectangle;
            // Grows each side by 2 pixels, so an 800x600 client area becomes 804x604 starting at
            // (-2,-2) and the image edges fall just outside the visible area.
            r.Inflate(2, 2);
            // The full path has the system's separators (the drawing library gets the name as it is).
            Image img = Image.FromFile(Path.GetFullPath(appPath + "Fondo.jpg"));
            g.DrawImage(img, r);
            // Disposing right after drawing releases the file, which Image.FromFile keeps open
            // while the image is alive.
            img.Dispose();
            string configFile = appPath + "Data.ini";
            string web = IniFiles.ReadKey(configFile, "Background", "Web", "LorreVex.es");
            // Each colour value read here must lie between 0 and 255, or Color.FromArgb throws.
            int red = Conversor.StringToInt(IniFiles.ReadKey(configFile, "Background", "TitleColorR", _red.ToString()));
            int green = Conversor.StringToInt(IniFiles.ReadKey(configFile, "Background", "TitleColorG", _green.ToString()));
            int blue = Conversor.StringToInt(IniFiles.ReadKey(configFile, "Background", "TitleColorB", _blue.ToString()));
            g.DrawString(web, new Font("Arial", 56, FontStyle.Bold), new SolidBrush(Color.FromArgb(red, green, blue)), 10, 0);
            // An alpha of 100 out of 255 makes the red DEMO text partly see-through over the
            // image.
            g.DrawString("DEMO", new Font("Arial", 28, FontStyle.Bold), new SolidBrush(Color.FromArgb(100, 255, 0, 0)), 20, 70);
        }

        [DefaultValue(false)]
        public new bool IsMdiContainer
        {
            get
            {
                return base.IsMdiContainer;
            }
            set
            {
                base.IsMdiContainer = value;
                if (value)
                {
                    // Only the first MdiClient found is set up, after which the loop breaks.
                    for (int i = 0; i < this.Controls.Count; i++)
                    {
                        MdiClient ctrl = (this.Controls[i] as MdiClient);
                        if (ctrl != null)
                        {
                            // Elimina parpadeo
                            ControlStyles flags = ControlStyles.DoubleBuffer;
                            try
                            {
                                // SetStyle is protected on Control, so it is reached through
                                // reflection. A SecurityException is ignored, and the client then
                                // stays single-buffered.
                                Type t = typeof(MdiClient);
                                BindingFlags eFlags = BindingFlags.Instance | BindingFlags.NonPublic;
                                MethodInfo method = t.GetMethod("SetStyle", eFlags);
                                method.Invoke(ctrl,
                                    new object[] { flags, true });
                            }
                            catch (SecurityException)
                            {
                            }
                            // Permite establecer color de fondo
                            ctrl.Paint +=
                                new PaintEventHandler(MdiClient_Paint);
                            break;
                        }
                    }
                }
            }
        }

        public Int32 Red
        {
            get
            {
                return _red;
            }
            set
            {
                _red = value;
            }
        }

        public Int32 Green
        {
            get
            {
                return _green;
            }
            set
            {
                _green = value;
            }
        }

        public Int32 Blue
        {
            get
            {
                return _blue;
            }
            set
            {
                _blue = value;
            }
        }
    }
}
