using System;
using System.Windows.Forms;

namespace ZBCommonControls
{
    /// <summary>
    /// Borderless text box inside a ZBTextBox. ZBTextBox counts its focus as its own (Focused), so
    /// the frame is repainted whenever this box gains or loses the focus.
    /// </summary>
    public class MyTextBox : TextBox
    {
        private ZBTextBox _parentTextBox;

        public ZBTextBox ParentTextBox
        {
            get { return _parentTextBox; }
            set { _parentTextBox = value; }
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            _parentTextBox.Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            _parentTextBox.Invalidate();
        }
    }
}
