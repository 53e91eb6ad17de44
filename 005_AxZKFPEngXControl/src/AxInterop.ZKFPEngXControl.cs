/*
 * Turns callbacks from the COM event interface IZKFPEngXEvents into .NET events on an AxZKFPEngX
 * control. A COM call reaches AxZKFPEngXEventMulticaster, which packs the arguments into one of
 * the small argument classes here. It passes that object, with the parent control as sender, to
 * the control's matching RaiseOn method. Only the image-received callback returns a value: its
 * flag is read back from the argument object after handlers run.
 */
namespace AxZKFPEngXControl
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using ZKFPEngXControl;

    /// <summary>
    /// Argument object for the feature-info callback; aQuality is the integer the COM caller
    /// passed, unchanged.
    /// </summary>
    public class IZKFPEngXEvents_OnFeatureInfoEvent
    {
        
        public int aQuality;
        
        public IZKFPEngXEvents_OnFeatureInfoEvent(int aQuality)
        {
            this.aQuality = aQuality;
        }
    }
    
    /// <summary>
    /// Unlike the other argument classes, a handler's change to aImageValid reaches the COM caller,
    /// because the multicaster copies the field back into its ref parameter.
    /// </summary>
    public class IZKFPEngXEvents_OnImageReceivedEvent
    {
        public bool aImageValid;
        
        public IZKFPEngXEvents_OnImageReceivedEvent(bool aImageValid)
        {
            this.aImageValid = aImageValid;
        }
    }

    public class IZKFPEngXEvents_OnEnrollEvent
    {
        
        public bool actionResult;
        
        /// <summary>
        /// Holds the template exactly as the COM call supplied it, typed as object, so a handler
        /// must cast it to the type the caller passed.
        /// </summary>
        public object aTemplate;
        
        public IZKFPEngXEvents_OnEnrollEvent(bool actionResult, object aTemplate)
        {
            this.actionResult = actionResult;
            this.aTemplate = aTemplate;
        }
    }
    
    public class IZKFPEngXEvents_OnCaptureEvent
    {
        
        public bool actionResult;
        
        public object aTemplate;
        
        public IZKFPEngXEvents_OnCaptureEvent(bool actionResult, object aTemplate)
        {
            this.actionResult = actionResult;
            this.aTemplate = aTemplate;
        }
    }
    
    public class IZKFPEngXEvents_OnCaptureToFileEvent
    {
        public bool actionResult;

        public IZKFPEngXEvents_OnCaptureToFileEvent(bool actionResult)
        {
            this.actionResult = actionResult;
        }
    }
    
    public class IZKFPEngXEvents_OnEnrollToFileEvent
    {
        public bool actionResult;

        public IZKFPEngXEvents_OnEnrollToFileEvent(bool actionResult)
        {
            this.actionResult = actionResult;
        }
    }
    
    public class IZKFPEngXEvents_OnCaptureExEvent
    {
        public int actionReult;
        
        public IZKFPEngXEvents_OnCaptureExEvent(int actionReult)
        {
            this.actionReult = actionReult;
        }
    }

    public class IZKFPEngXEvents_OnEnrollExEvent
    {
        
        public int actionResult;
        
        public IZKFPEngXEvents_OnEnrollExEvent(int actionResult)
        {
            this.actionResult = actionResult;
        }
    }

    /// <summary>
    /// ClassInterfaceType.None stops COM from generating a class interface, so COM clients reach
    /// this object only through the interfaces it implements.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class AxZKFPEngXEventMulticaster : IZKFPEngXEvents
    {
        /// <summary>
        /// Receives every callback and is also passed as the event sender; it is set once, in the
        /// constructor.
        /// </summary>
        private AxZKFPEngX parent;

        /// <summary>
        /// parent must not be null, since every callback dereferences it; a null fails only later,
        /// as a NullReferenceException on the first event.
        /// </summary>
        public AxZKFPEngXEventMulticaster(AxZKFPEngX parent)
        {
            this.parent = parent;
        }

        public virtual void OnFeatureInfo(int aQuality)
        {
            IZKFPEngXEvents_OnFeatureInfoEvent ie = new IZKFPEngXEvents_OnFeatureInfoEvent(aQuality);
            parent.RaiseOnOnFeatureInfo(parent, ie);
        }

        public virtual void OnImageReceived(ref bool aImageValid)
        {
            IZKFPEngXEvents_OnImageReceivedEvent ie = new IZKFPEngXEvents_OnImageReceivedEvent(aImageValid);
            parent.RaiseOnOnImageReceived(parent, ie);
            // Runs after all handlers: if the caller sent true and a handler set the field to
            // false, the COM caller gets false through ref. Without this line, handler changes
            // would be lost.
            aImageValid = ie.aImageValid;
        }

        public virtual void OnEnroll(bool actionResult, object aTemplate)
        {
            // This method has no ref or out parameter, so field changes a handler makes here never
            // return to the COM caller.
            IZKFPEngXEvents_OnEnrollEvent ie = new IZKFPEngXEvents_OnEnrollEvent(actionResult, aTemplate);
            parent.RaiseOnOnEnroll(parent, ie);
        }

        public virtual void OnCapture(bool actionResult, object aTemplate)
        {
            IZKFPEngXEvents_OnCaptureEvent ie = new IZKFPEngXEvents_OnCaptureEvent(actionResult, aTemplate);
            parent.RaiseOnOnCapture(parent, ie);
        }

        public virtual void OnCaptureToFile(bool actionResult)
        {
            IZKFPEngXEvents_OnCaptureToFileEvent ie = new IZKFPEngXEvents_OnCaptureToFileEvent(actionResult);
            parent.RaiseOnOnCaptureToFile(parent, ie);
        }

        public virtual void OnEnrollToFile(bool actionResult)
        {
            IZKFPEngXEvents_OnEnrollToFileEvent ie = new IZKFPEngXEvents_OnEnrollToFileEvent(actionResult);
            parent.RaiseOnOnEnrollToFile(parent, ie);
        }

        public virtual void OnFingerTouching()
        {
            // These two callbacks carry no data, so a new empty EventArgs is passed instead of a
            // dedicated argument class.
            EventArgs e = new EventArgs();
            parent.RaiseOnOnFingerTouching(parent, e);
        }
        
        public virtual void OnFingerLeaving()
        {
            EventArgs e = new EventArgs();
            parent.RaiseOnOnFingerLeaving(parent, e);
        }

        public virtual void OnCaptureEx(int actionReult)
        {
            IZKFPEngXEvents_OnCaptureExEvent ie = new IZKFPEngXEvents_OnCaptureExEvent(actionReult);
            parent.RaiseOnOnCaptureEx(parent, ie);
        }

        public virtual void OnEnrollEx(int actionResult)
        {
            IZKFPEngXEvents_OnEnrollExEvent ie = new IZKFPEngXEvents_OnEnrollExEvent(actionResult);
            parent.RaiseOnOnEnrollEx(parent, ie);
        }
    }
    
    /// <summary>
    /// Handlers receive the AxZKFPEngX control as sender, because the multicaster passes parent in
    /// that position.
    /// </summary>
    public delegate void IZKFPEngXEvents_OnFeatureInfoEventHandler(object sender, IZKFPEngXEvents_OnFeatureInfoEvent e);
    
    public delegate void IZKFPEngXEvents_OnImageReceivedEventHandler(object sender, IZKFPEngXEvents_OnImageReceivedEvent e);
    
    public delegate void IZKFPEngXEvents_OnEnrollEventHandler(object sender, IZKFPEngXEvents_OnEnrollEvent e);
    
    public delegate void IZKFPEngXEvents_OnCaptureEventHandler(object sender, IZKFPEngXEvents_OnCaptureEvent e);
    
    public delegate void IZKFPEngXEvents_OnCaptureToFileEventHandler(object sender, IZKFPEngXEvents_OnCaptureToFileEvent e);
    
    public delegate void IZKFPEngXEvents_OnEnrollToFileEventHandler(object sender, IZKFPEngXEvents_OnEnrollToFileEvent e);
    
    public delegate void IZKFPEngXEvents_OnCaptureExEventHandler(object sender, IZKFPEngXEvents_OnCaptureExEvent e);
    
    public delegate void IZKFPEngXEvents_OnEnrollExEventHandler(object sender, IZKFPEngXEvents_OnEnrollExEvent e);
}
