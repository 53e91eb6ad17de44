using System;
using System.Windows.Forms;

namespace ZBCommonControls
{
    /// <summary>
    /// Drop-down window holding one control (ZBDateTimePicker's calendar). Show(control) opens it
    /// under the control, left aligned; it closes on Hide or, as any drop-down, on a click outside.
    /// </summary>
    public class Popup : ToolStripDropDown
    {
        private bool _useFadeEffect = true;
        private Timer _fadeTimer;

        public Popup(Control content)
        {
            AutoSize = false;
            Padding = Padding.Empty;
            Margin = Padding.Empty;
            ToolStripControlHost host = new ToolStripControlHost(content);
            host.AutoSize = false;
            host.Padding = Padding.Empty;
            host.Margin = Padding.Empty;
            host.Size = content.Size;
            Size = content.Size;
            // The content keeps its own font: a drop-down's font is the menu font (11 pt under
            // Mono), too big for the calendar's fixed cells.
            Font = content.Font;
            Items.Add(host);
            _fadeTimer = new Timer();
            _fadeTimer.Interval = 20;
            _fadeTimer.Tick += new EventHandler(FadeTimer_Tick);
        }

        /// <summary>
        /// When set, the window fades in from transparent when it opens.
        /// </summary>
        public bool UseFadeEffect
        {
            get { return _useFadeEffect; }
            set { _useFadeEffect = value; }
        }

        public void Show(Control control)
        {
            Show(control, 0, control.Height);
        }

        protected override void OnOpened(EventArgs e)
        {
            if (_useFadeEffect)
            {
                Opacity = 0;
                _fadeTimer.Start();
            }
            base.OnOpened(e);
        }

        private void FadeTimer_Tick(object sender, EventArgs e)
        {
            if (Opacity < 1)
                Opacity = Math.Min(1, Opacity + 0.25);
            else
                _fadeTimer.Stop();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _fadeTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}
