using System.Drawing;
using System.Windows.Forms;

namespace ZBCommonControls
{
    /// <summary>
    /// Borderless form holding a ComboBox's list. ComboBox places and sizes it, makes it an owned
    /// form of its own form and shows or hides it; it is shown without taking the activation, so
    /// the ComboBox keeps the focus and the keyboard while the list is open.
    /// </summary>
    public class DropDownContainer : Form
    {
        private const int WM_MOUSEACTIVATE = 0x21;
        private const int MA_NOACTIVATE = 3;

        private ImageList _control;
        private Color _focusedBorderColor = Color.Orange;

        public DropDownContainer()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            // One pixel left all round for the border painted in FocusedBorderColor.
            Padding = new Padding(1);
            _control = new ImageList();
            _control.Dock = DockStyle.Fill;
            Controls.Add(_control);
        }

        /// <summary>
        /// The list of items.
        /// </summary>
        public ImageList Control
        {
            get { return _control; }
        }

        public Color FocusedBorderColor
        {
            get { return _focusedBorderColor; }
            set
            {
                _focusedBorderColor = value;
                Invalidate();
            }
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        public void ShowDropDown()
        {
            // Mono moves a form its owner releases (ComboBox.HideDropDown) under a hidden window,
            // where it is never drawn again: the list gets a new window each time it opens.
            RecreateHandle();
            Show();
        }

        public void HideDropDown()
        {
            Hide();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Pen pen = new Pen(_focusedBorderColor))
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
        }

        /// <summary>
        /// A click on the list does not activate this form.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_MOUSEACTIVATE)
            {
                m.Result = (System.IntPtr)MA_NOACTIVATE;
                return;
            }
            base.WndProc(ref m);
        }
    }

    /// <summary>
    /// Listens to the messages of the form of a ComboBox while its list is open (ComboBox assigns
    /// and releases the form's handle): the list is closed when the application loses the
    /// activation or the form's caption or border is clicked.
    /// </summary>
    public class ActivationListener : NativeWindow
    {
        private const int WM_ACTIVATEAPP = 0x1C;
        private const int WM_NCLBUTTONDOWN = 0xA1;

        private ComboBox _owner;

        public ActivationListener(ComboBox owner)
        {
            _owner = owner;
        }

        protected override void WndProc(ref Message m)
        {
            // The form handles the message first: closing the list releases this handle.
            base.WndProc(ref m);
            if ((m.Msg == WM_ACTIVATEAPP && m.WParam == System.IntPtr.Zero) || m.Msg == WM_NCLBUTTONDOWN)
            {
                _owner.DroppedDown = false;
            }
        }
    }
}
