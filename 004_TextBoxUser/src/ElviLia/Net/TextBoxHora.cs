/*
 * Time entry box that takes four digits as HHMM and shows them as HH:MM once focus leaves.
 * Keystrokes are limited to digits and backspace, and Enter moves on by sending a Tab. On leave,
 * PonFormato checks the text; if it fails, focus goes back to the box and an ErrorProvider message
 * is shown. On the next entry, OnEnter strips the colon so the user edits bare digits again.
 * Valido reports the latest result.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Linq;

namespace TextBoxUser.ElviLia.Net {
    public class TextBoxHora : TextBox {
        private ErrorProvider ErrorP;
        /// <summary>
        /// Set when PonFormato pulls focus back after bad input, so for that one re-entry OnEnter
        /// does not strip the colon or reset MaxLength.
        /// </summary>
        private bool boolRevuelta;
        private bool boolPermitirVacio;
        private bool boolPermitirCambio;
        private bool boolPermitirHora24;
        private bool boolValido;

        public TextBoxHora() {
            TextChanged += new EventHandler(this.TextBoxUser_TextChanged);
            ErrorP = new ErrorProvider();
            boolPermitirVacio = true;
            boolPermitirCambio = true;
            boolPermitirHora24 = false;
            boolValido = true;
        }

        protected override void OnKeyPress(KeyPressEventArgs e) {
            base.OnKeyPress(e);
            // Enter (13) clears the error, then either flags an empty box when PermitirVacio is
            // false or sends a Tab to move on; the key itself is swallowed.
            if (e.KeyChar == 13) {
                ErrorP.SetError(this, "");
                if ((!boolPermitirVacio) && (Text.Length == 0)) {
                    ImpedirVacio();
                } else {
                    SendKeys.Send("{tab}");
                }
                e.Handled = true;

            } else if ((!char.IsDigit(e.KeyChar)) && (e.KeyChar != 8)) {
                // Every other key except backspace (8) is dropped, so typing yields only digits.
                e.Handled = true;
            }
        }

        protected override void OnLeave(EventArgs e) {
            base.OnLeave(e);
            PonFormato();
        }
        /// <summary>
        /// Blank text is left as it is. Otherwise the text must be exactly four digits with hours
        /// 00 to 23 and minutes 00 to 59, or be 2400 when Permitir24H is set. For example, 0930
        /// becomes 09:30 and MaxLength rises to 5 to fit the colon, while 0960 or 123 is rejected.
        /// </summary>
        private void PonFormato() {
            if (Strings.Trim(Text) != "") {
                if (TextLength != 4 || !Text.All(c => c >= '0' && c <= '9')) {
                    boolRevuelta = true;
                    Focus();
                    boolValido = false;
                    ErrorP.SetError(this, "Formato de Hora Incorrecto");
                } else if ((((Conversions.ToInteger(Strings.Mid(Text, 1, 2)) >= 0 & Conversions.ToInteger(Strings.Mid(Text, 1, 2)) <= 23) & (Conversions.ToInteger(Strings.Mid(Text, 3, 2)) >= 0 & (Conversions.ToInteger(Strings.Mid(Text, 3, 2)) <= 59))) | ((Text == "2400") & Permitir24H))) {
                    MaxLength = 5;
                    Text = Strings.Mid(Text, 1, 2) + ":" + Strings.Mid(Text, 3, 2);
                    boolValido = true;
                } else {
                    boolRevuelta = true;
                    boolValido = false;
                    Focus();
                    ErrorP.SetError(this, "Formato de Hora Incorrecto");
                }
            }
        }

        protected override void OnEnter(EventArgs e) {
            base.OnEnter(e);

            if (!boolRevuelta) {
                // Drops the colon, so 09:30 becomes 0930; four-digit text is left unchanged.
                Text = Text.Replace(":", "");
                MaxLength = 4;
            }
            boolRevuelta = false;
        }

        public bool PermitirVacio {
            get {
                return boolPermitirVacio;
            }
            set {
                boolPermitirVacio = value;
            }
        }
        public bool PermitirCambio {
            get {
                return boolPermitirCambio;
            }
            set {
                boolPermitirCambio = value;
            }
        }
        private void ImpedirVacio() {
            if (Strings.Trim(Text).Length == 0) {
                boolValido = false;
                ErrorP.SetError(this, "Este campo no puede estar en blanco");
                base.Focus();
            }
        }
        protected override void OnValidated(EventArgs e) {
            base.OnValidated(e);
            // Here the empty check runs only when both PermitirVacio and PermitirCambio are false.
            if ((!boolPermitirVacio && !boolPermitirCambio)) {
                ImpedirVacio();
            }
        }

        private void TextBoxUser_TextChanged(System.Object sender, System.EventArgs e) {
            // Any edit removes the error icon.
            ErrorP.SetError(this, "");
            ErrorP.Dispose();
        }

        protected override void OnLostFocus(EventArgs e) {
            base.OnLostFocus(e);
            // An invalid value keeps its error icon after focus moves away.
            if (boolValido) {
                ErrorP.SetError(this, "");
                ErrorP.Dispose();
            }
        }

        public bool Permitir24H {
            get {
                return boolPermitirHora24;
            }
            set {
                boolPermitirHora24 = value;
            }
        }

        public bool Valido {
            get {
                return boolValido;
            }
        }
    }
}
