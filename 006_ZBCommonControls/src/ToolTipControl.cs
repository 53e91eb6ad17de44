/*
 * A base control that owns one balloon-style ToolTip and shows ToolTipText for itself, registering
 * the text with the ToolTip only when it changes; Dispose releases the ToolTip.
 */
using System.Windows.Forms;
using System.ComponentModel;

namespace ZBCommonControls
{
    public class ToolTipControl : Control
    {
        /// <summary>
        /// Writing this public field directly bypasses SetToolTip, so the shown tip changes only
        /// through ToolTipText.
        /// </summary>
        public string m_toolTipText;
        private ToolTip m_toolTip;
        public ToolTipControl()
        {
            m_toolTip = new ToolTip();
            m_toolTip.IsBalloon = true;
            m_toolTip.UseAnimation = true;
            m_toolTip.UseFading = true;
        }
        [Localizable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true)]
        public string ToolTipText
        {
            get
            {
                return this.m_toolTipText;
            }
            set
            {
                // Skips SetToolTip when the same text is assigned again.
                if (m_toolTipText != value)
                {
                    m_toolTipText = value;
                    m_toolTip.SetToolTip(this, m_toolTipText);
                }
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && m_toolTip != null)
            {
                m_toolTip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
