using System;
using System.Windows.Forms;

namespace TextBoxUser.ElviLia.Net
{
	public class TextBoxUser :  TextBox
	{
		
		private System.ComponentModel.IContainer components;
		private ErrorProvider ErrorP;
		private string strToolTipTex;
		private bool boolControlaDigito;
		private bool boolPermitirVacio;
		private bool boolPermitirCambio;
		private bool boolPermitirDecimales;
		private bool boolValido;

		public TextBoxUser(System.ComponentModel.IContainer Container)
			: this()
		{
			//Para la compatibilidad con el Diseñador
			Container.Add(this);
		}

		public TextBoxUser()
		{
			TextChanged += TextBoxUser_TextChanged;
			ErrorP = new ErrorProvider();
			boolPermitirDecimales = false; //establece valor predeterminado
			//Llamada necesaria para el Diseñador
			InitializeComponent();

		}
		#region Código generado por el Diseñador de componentes 
		
		//UserControl reemplaza a Dispose para limpiar la lista de componentes.
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		//NOTE: El Diseñador de componentes necesita el siguiente procedimiento
		//Puede modificarse utilizando el diseñador de Windows.
		//No lo modifique con el editor de código.
		[System.Diagnostics.DebuggerStepThrough()]private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion
		
		protected override void OnValidated(EventArgs e)
		{
			base.OnValidated(e);
			
			// The blank check runs only when both PermitirVacio and PermitirCambio are false;
			// otherwise the field counts as valid whatever it holds.
			if (!boolPermitirVacio & !boolPermitirCambio)
			{
				ImpedirVacio();
			}
			else
			{
				//--Si tiene permiso de vacio
				boolValido = true;
			}
		}
		
		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			if (boolValido)
			{
				ErrorP.SetError(this, "");
				ErrorP.Dispose();
			}
		}
		
		private void TextBoxUser_TextChanged(object sender, EventArgs e)
		{
			ErrorP.SetError(this, "");
			ErrorP.Dispose();
			boolValido = true;
		}
		
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			ErrorP.SetError(this, "");
			if (e.KeyChar == '\r')
			{
				//---verifica si permite vacio
				if (!(boolPermitirVacio || (Text.Length != 0)))
				{
					// Only a truly empty text stops Enter here; spaces alone pass on to Tab.
					ImpedirVacio();
				}
				else
				{
					//--salta siguiente
					SendKeys.Send("{tab}");
				}
				// Enter is always consumed, whether focus moved on or not.
				e.Handled = true;
			}

			else if (boolControlaDigito && ! (char.IsDigit(e.KeyChar)) && ! (Convert.ToUInt32(e.KeyChar) == 8))
			{
				//--Si son letras y el control esta activo
				//---VERIFICAMOS SI PERMITE USAR EL PUNTO PARA DECIMALES
				if ( boolPermitirDecimales)
				{
					//--VERIFICA SI INGRESO LA PALABRA COMA: ESTO YA QUE COMA ES DECIMAL PERMITIDO
					if (e.KeyChar.ToString() != ",")
					{ e.Handled = true; //--Cancelamos y salida del evento...
						//--verificamos si ingreso punto y que no tenga coma
						if (e.KeyChar.ToString() == "." & Text.IndexOf(",") == -1)
						{ //--mandamos una coma
							// The typed dot is cancelled and a comma is appended at the end of the
							// text, not at the caret, and only while the text has no comma yet.
							this.AppendText(",");
						}
					}
				}
				else //--si no permitimos decimales cualquier otro caracter da error
				{
					ErrorP.SetError(this, "Este campo solo permite valores numéricos"); //---COLOCA ERROR EN VENTANA.
					e.Handled = true; //--Cancelamos y salida del evento...
				}
			}
		}
		
		public bool SoloDigitos
		{
			get
			{
				return boolControlaDigito;
			}
			set
			{
				boolControlaDigito = value;
			}
		}
		
		public bool PermitirDecimales
		{
			get
			{
				return boolPermitirDecimales;
			}
			set
			{
				boolPermitirDecimales = value;
			}
		}
		
		public bool PermitirVacio
		{
			get
			{
				return boolPermitirVacio;
			}
			set
			{
				boolPermitirVacio = value;
			}
		}
		
		public bool PermitirCambio
		{
			get
			{
				return boolPermitirCambio;
			}
			set
			{
				boolPermitirCambio = value;
			}
		}
		
		
		private void ImpedirVacio()
		{
			// Trimming makes whitespace-only text count as blank, and Focus keeps the user in the
			// field.
			if (Microsoft.VisualBasic.Strings.Trim(Text).Length == 0)
			{
				boolValido = false;
				ErrorP.SetError(this, "Este campo no puede estar en blanco");
				Focus();
			}
			else
			{
				boolValido = true;
			}
		}
		
		/// <summary>
		/// False until the text changes or a check passes; any text change sets it true.
		/// </summary>
		public bool Valido
		{
			get
			{
				return boolValido;
			}
		}
	}
}
