// Stand-in for the fingerprint engine's COM library ZKFPEngXControl (the ActiveX control's type
// library): the class ZKFPEngXClass with only the members 007 EmployeesUSB calls (EncodeTemplate,
// DecodeTemplate, FPEngineVersion) and the event interface IZKFPEngXEvents that 005's
// AxZKFPEngXEventMulticaster implements. The engine itself is Windows-only; here a template's text
// form is the base64 of its bytes, so DecodeTemplate gives back exactly what EncodeTemplate took.
using System;

namespace ZKFPEngXControl
{
    /// <summary>Events the fingerprint control raises to its connected sink.</summary>
    public interface IZKFPEngXEvents
    {
        void OnFeatureInfo(int aQuality);
        void OnImageReceived(ref bool aImageValid);
        void OnEnroll(bool actionResult, object aTemplate);
        void OnCapture(bool actionResult, object aTemplate);
        void OnCaptureToFile(bool actionResult);
        void OnEnrollToFile(bool actionResult);
        void OnFingerTouching();
        void OnFingerLeaving();
        void OnCaptureEx(int actionReult);
        void OnEnrollEx(int actionResult);
    }

    /// <summary>The fingerprint engine: converts templates between their bytes and their text form.</summary>
    public class ZKFPEngXClass
    {
        public ZKFPEngXClass()
        {
            FPEngineVersion = "9";
        }

        /// <summary>Algorithm version of the templates handled ("9" or "10").</summary>
        public virtual string FPEngineVersion { get; set; }

        /// <summary>
        /// Turns the template bytes (a byte array) into their text form; false, leaving the text
        /// as it was, when the source is not a byte array.
        /// </summary>
        public virtual bool EncodeTemplate(object template, ref string text)
        {
            byte[] bytes = template as byte[];
            if (bytes == null)
                return false;
            text = Convert.ToBase64String(bytes);
            return true;
        }

        /// <summary>
        /// Turns a template's text form back into its bytes (a byte array); false, leaving the
        /// result as it was, when the text is not a template's text form.
        /// </summary>
        public virtual bool DecodeTemplate(string text, ref object template)
        {
            try
            {
                template = Convert.FromBase64String(text);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (ArgumentNullException)
            {
                return false;
            }
        }
    }
}
