/*
 * Hosts the fingerprint engine's ActiveX control on a Windows Forms surface and republishes its
 * enrollment, capture, image and finger notifications as .NET events of this control. Subscribers
 * attach to the public events; the Raise methods are internal, so only code in this assembly fires
 * them.
 */
namespace AxZKFPEngXControl
{
    using System;
    using System.Windows.Forms;
    using ZKFPEngXControl;

    /// <summary>
    /// Windows Forms host of the fingerprint engine's ActiveX control. The control's events come in
    /// through AxZKFPEngXEventMulticaster, which hands each one to the RaiseOnOn… method below, and
    /// that raises the matching event to the handlers subscribed here. Under Mono an AxHost can be
    /// built and its events raised, but it gets no window (AxHost.CreateHandle throws
    /// NotSupportedException), so it cannot be shown on a form there.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(true)]
    [System.ComponentModel.DefaultEvent("OnFeatureInfo")]
    public class AxZKFPEngX : AxHost
    {
        /// <summary>
        /// AxHost creates the COM object from the class ID passed as a string, here the GUID of
        /// ZKFPEngXClass from the interop assembly.
        /// </summary>
        public AxZKFPEngX() :
                base(typeof(ZKFPEngXClass).GUID.ToString())
        {
        }

        /// <summary>
        /// Named by DefaultEvent, so double-clicking the control in the designer wires a handler to
        /// this event.
        /// </summary>
        public event IZKFPEngXEvents_OnFeatureInfoEventHandler OnFeatureInfo;

        public event IZKFPEngXEvents_OnImageReceivedEventHandler OnImageReceived;

        public event IZKFPEngXEvents_OnEnrollEventHandler OnEnroll;

        public event IZKFPEngXEvents_OnCaptureEventHandler OnCapture;

        public event IZKFPEngXEvents_OnCaptureToFileEventHandler OnCaptureToFile;

        public event IZKFPEngXEvents_OnEnrollToFileEventHandler OnEnrollToFile;

        /// <summary>
        /// OnFingerTouching and OnFingerLeaving carry plain EventArgs: a handler learns only that
        /// the event happened, with no data.
        /// </summary>
        public event EventHandler OnFingerTouching;

        public event EventHandler OnFingerLeaving;

        public event IZKFPEngXEvents_OnCaptureExEventHandler OnCaptureEx;

        public event IZKFPEngXEvents_OnEnrollExEventHandler OnEnrollEx;

        internal void RaiseOnOnFeatureInfo(object sender, IZKFPEngXEvents_OnFeatureInfoEvent e)
        {
            // With no handler attached the notification is dropped; every Raise method below makes
            // this same null check before calling.
            if ((this.OnFeatureInfo != null))
            {
                // sender is passed on as the multicaster gave it, not replaced by this control.
                this.OnFeatureInfo(sender, e);
            }
        }

        internal void RaiseOnOnImageReceived(object sender, IZKFPEngXEvents_OnImageReceivedEvent e)
        {
            if ((this.OnImageReceived != null))
            {
                this.OnImageReceived(sender, e);
            }
        }

        internal void RaiseOnOnEnroll(object sender, IZKFPEngXEvents_OnEnrollEvent e)
        {
            if ((this.OnEnroll != null))
            {
                this.OnEnroll(sender, e);
            }
        }

        internal void RaiseOnOnCapture(object sender, IZKFPEngXEvents_OnCaptureEvent e)
        {
            if ((this.OnCapture != null))
            {
                this.OnCapture(sender, e);
            }
        }

        internal void RaiseOnOnCaptureToFile(object sender, IZKFPEngXEvents_OnCaptureToFileEvent e)
        {
            if ((this.OnCaptureToFile != null))
            {
                this.OnCaptureToFile(sender, e);
            }
        }

        internal void RaiseOnOnEnrollToFile(object sender, IZKFPEngXEvents_OnEnrollToFileEvent e)
        {
            if ((this.OnEnrollToFile != null))
            {
                this.OnEnrollToFile(sender, e);
            }
        }

        internal void RaiseOnOnFingerTouching(object sender, EventArgs e)
        {
            if ((this.OnFingerTouching != null))
            {
                this.OnFingerTouching(sender, e);
            }
        }

        internal void RaiseOnOnFingerLeaving(object sender, EventArgs e)
        {
            if ((this.OnFingerLeaving != null))
            {
                this.OnFingerLeaving(sender, e);
            }
        }

        /// <summary>
        /// The Ex variants have their own argument types, separate from OnCapture and OnEnroll; a
        /// handler on one does not receive the other.
        /// </summary>
        internal void RaiseOnOnCaptureEx(object sender, IZKFPEngXEvents_OnCaptureExEvent e)
        {
            if ((this.OnCaptureEx != null))
            {
                this.OnCaptureEx(sender, e);
            }
        }

        internal void RaiseOnOnEnrollEx(object sender, IZKFPEngXEvents_OnEnrollExEvent e)
        {
            if ((this.OnEnrollEx != null))
            {
                this.OnEnrollEx(sender, e);
            }
        }
    }
}
