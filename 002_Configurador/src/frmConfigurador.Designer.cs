namespace Configurador
{
    partial class frmConfigurador
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
    
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    
        #region Windows Form Designer generated code
    
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmConfigurador));
            this.cmdAceptar = new ZBCommonControls.Button();
            this.cmdTestear = new ZBCommonControls.Button();
            this.cmdCerrar = new ZBCommonControls.Button();
            this.group1 = new ZBCommonControls.Group();
            this.txtDatabase = new ZBCommonControls.ZBTextBox();
            this.lblDatabase = new System.Windows.Forms.Label();
            this.cmdEscoger = new ZBCommonControls.Button();
            this.txtPassword = new ZBCommonControls.ZBTextBox();
            this.txtUsuario = new ZBCommonControls.ZBTextBox();
            this.txtDireccion = new ZBCommonControls.ZBTextBox();
            this.cmbAutentificacion = new ZBCommonControls.ComboBox();
            this.cmbTipoServidor = new ZBCommonControls.ComboBox();
            this.icSQLServer = new ZBCommonControls.ImageComboItem();
            this.icMySQL = new ZBCommonControls.ImageComboItem();
            this.icOracle = new ZBCommonControls.ImageComboItem();
            this.icAccess = new ZBCommonControls.ImageComboItem();
            this.lblContraseña = new System.Windows.Forms.Label();
            this.lblUsuario = new System.Windows.Forms.Label();
            this.lblDireccion = new System.Windows.Forms.Label();
            this.lblAutentifación = new System.Windows.Forms.Label();
            this.lblTipoServidor = new System.Windows.Forms.Label();
            this.group1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmdAceptar
            // 
            this.cmdAceptar.BackgroundTexture = null;
            this.cmdAceptar.Corners.BottomLeft = 3;
            this.cmdAceptar.Corners.BottomRight = 3;
            this.cmdAceptar.Corners.TopLeft = 3;
            this.cmdAceptar.Corners.TopRight = 3;
            this.cmdAceptar.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cmdAceptar.DialogResult = System.Windows.Forms.DialogResult.None;
            this.cmdAceptar.DropDownLocation = new System.Drawing.Point(0, 0);
            this.cmdAceptar.DropDownVisible = false;
            this.cmdAceptar.Icon = ((System.Drawing.Image)(resources.GetObject("cmdAceptar.Icon")));
            resources.ApplyResources(this.cmdAceptar, "cmdAceptar");
            this.cmdAceptar.InvalidateStyles = false;
            this.cmdAceptar.Name = "cmdAceptar";
            this.cmdAceptar.StyleClick.BorderColor = System.Drawing.Color.Black;
            this.cmdAceptar.StyleClick.BorderWidth = 1;
            this.cmdAceptar.StyleClick.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmdAceptar.StyleClick.GradientInfo.Angle = 90;
            this.cmdAceptar.StyleClick.GradientInfo.Color1 = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(170)))), ((int)(((byte)(185)))));
            this.cmdAceptar.StyleClick.GradientInfo.Color2 = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
            this.cmdAceptar.StyleClick.GradientInfo.Style = ZBCommonControls.GradientStyle.RightShine;
            this.cmdAceptar.StyleClick.TextColor = System.Drawing.Color.Black;
            this.cmdAceptar.StyleDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(126)))), ((int)(((byte)(190)))));
            this.cmdAceptar.StyleDisabled.BorderWidth = 1;
            this.cmdAceptar.StyleDisabled.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmdAceptar.StyleDisabled.GradientInfo.Angle = 90;
            this.cmdAceptar.StyleDisabled.GradientInfo.Color1 = System.Drawing.Color.White;
            this.cmdAceptar.StyleDisabled.GradientInfo.Color2 = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(170)))), ((int)(((byte)(185)))));
            this.cmdAceptar.StyleDisabled.GradientInfo.Style = ZBCommonControls.GradientStyle.TopShine;
            this.cmdAceptar.StyleDisabled.TextColor = System.Drawing.SystemColors.GrayText;
            this.cmdAceptar.StyleFocus.BorderColor = System.Drawing.Color.Black;
            this.cmdAceptar.StyleFocus.BorderWidth = 1;
            this.cmdAceptar.StyleFocus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmdAceptar.StyleFocus.GradientInfo.Angle = 90;
            this.cmdAceptar.StyleFocus.GradientInfo.Color1 = System.Drawing.Color.White;
            this.cmdAceptar.StyleFocus.GradientInfo.Color2 = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(170)))), ((int)(((byte)(185)))));
            this.cmdAceptar.StyleFocus.GradientInfo.Style = ZBCommonControls.GradientStyle.TopShine;
            this.cmdAceptar.StyleFocus.TextColor = System.Drawing.Color.Black;
            this.cmdAceptar.StyleNormal.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(126)))), ((int)(((byte)(190)))));
            this.cmdAceptar.StyleNormal.BorderWidth = 1;
            this.cmdAceptar.StyleNormal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmdAceptar.StyleNormal.GradientInfo.Angle = 90;
            this.cmdAceptar.StyleNormal.GradientInfo.Color1 = System.Drawing.Color.White;
            this.cmdAceptar.StyleNormal.GradientInfo.Color2 = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(170)))), ((int)(((byte)(185)))));
            this.cmdAceptar.StyleNormal.GradientInfo.Style = ZBCommonControls.GradientStyle.TopShine;
            this.cmdAceptar.StyleNormal.TextColor = System.Drawing.Color.Black;
            this.cmdAceptar.StyleOver.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(70)))), ((int)(((byte)(125)))));
            this.cmdAceptar.StyleOver.BorderWidth = 1;
            this.cmdAceptar.StyleOver.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmdAceptar.StyleOver.GradientInfo.Angle = 90;
            this.cmdAceptar.StyleOver.GradientInfo.Color1 = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.cmdAceptar.StyleOver.GradientInfo.Color2 = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(170)))), ((int)(((byte)(185)))));
            this.cmdAceptar.StyleOver.GradientInfo.Style = ZBCommonControls.GradientStyle.VerticalCenter;
            this.cmdAceptar.StyleOver.TextColor = System.Drawing.Color.Black;
            this.cmdAceptar.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.cmdAceptar.Click += new System.EventHandler(this.cmdAceptar_Click);
            // 
            // cmdTestear
            // 
            this.cmdTestear.BackgroundTexture = null;
            this.cmdTestear.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cmdTestear.DialogResult = System.Windows.Forms.DialogResult.None;
            this.cmdTestear.DropDownLocation = new System.Drawing.Point(0, 0);
            this.cmdTestear.DropDownVisible = false;
            this.cmdTestear.Icon = ((System.Drawing.Image)(resources.GetObject("cmdTestear.Icon")));
            resources.ApplyResources(this.cmdTestear, "cmdTestear");
            this.cmdTestear.InvalidateStyles = false;
            this.cmdTestear.Name = "cmdTestear";
            this.cmdTestear.StyleClick.BorderColor = System.Drawing.Color.Black;
            this.cmdTestear.StyleClick.BorderWidth = 1;
            this.cmdTestear.StyleClick.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmdTestear.StyleClick.GradientInfo.Angle = 90;
            this.cmdTestear.StyleClick.GradientInfo.Color1 = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(170)))), ((int)(((byte)(185)))));
            this.cmdTestear.StyleClick.GradientInfo.Color2 = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
            this.cmdTestear.StyleClick.GradientInfo.Style = ZBCommonControls.GradientStyle.RightShine;
            this.cmdTestear.StyleClick.TextColor = System.Drawing.Color.Black;
            this.cmdTestear.StyleDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(126)))), ((int)(((byte)(190)))));
            this.cmdTestear.StyleDisabled.BorderWidth = 1;
            this.cmdTestear.StyleDisabled.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmdTestear.StyleDisabled.GradientInfo.Angle = 90;
            this.cmdTestear.StyleDisabled.GradientInfo.Color1 = System.Drawing.Color.White;
            this.cmdTestear.StyleDisabled.GradientInfo.Color2 = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(170)))), ((int)(((byte)(185)))));
            this.cmdTestear.StyleDisabled.GradientInfo.Style = ZBCommonControls.GradientStyle.TopShine;
            this.cmdTestear.StyleDisabled.TextColor = System.Drawing.SystemColors.GrayText;
            this.cmdTestear.StyleFocus.BorderColor = System.Drawing.Color.Black;
            this.cmdTestear.StyleFocus.BorderWidth = 1;
            this.cmdTestear.StyleFocus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmdTestear.StyleFocus.GradientInfo.Angle = 90;
            this.cmdTestear.StyleFocus.GradientInfo.Color1 = System.Drawing.Color.White;
            this.cmdTestear.StyleFocus.GradientInfo.Color2 = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(170)))), ((int)(((byte)(185)))));
            this.cmdTestear.StyleFocus.GradientInfo.Style = ZBCommonControls.GradientStyle.TopShine;
            this.cmdTestear.StyleFocus.TextColor = System.Drawing.Color.Black;
            this.cmdTestear.StyleNormal.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(126)))), ((int)(((byte)(190)))));
            this.cmdTestear.StyleNormal.BorderWidth = 1;
            this.cmdTestear.StyleNormal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmdTestear.StyleNormal.GradientInfo.Angle = 90;
            this.cmdTestear.StyleNormal.GradientInfo.Color1 = System.Drawing.Color.White;
            this.cmdTestear.StyleNormal.GradientInfo.Color2 = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(170)))), ((int)(((byte)(185)))));
            this.cmdTestear.StyleNormal.GradientInfo.Style = ZBCommonControls.GradientStyle.TopShine;
            this.cmdTestear.StyleNormal.TextColor = System.Drawing.Color.Black;
            this.cmdTestear.StyleOver.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(70)))), ((int)(((byte)(125)))));
            this.cmdTestear.StyleOver.BorderWidth = 1;
            this.cmdTestear.StyleOver.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmdTestear.StyleOver.GradientInfo.Angle = 90;
            this.cmdTestear.StyleOver.GradientInfo.Color1 = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.cmdTestear.StyleOver.GradientInfo.Color2 = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(170)))), ((int)(((byte)(185)))));
            this.cmdTestear.StyleOver.GradientInfo.Style = ZBCommonControls.GradientStyle.VerticalCenter;
            this.cmdTestear.StyleOver.TextColor = System.Drawing.Color.Black;
            this.cmdTestear.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.cmdTestear.Click += new System.EventHandler(this.cmdTestear_Click);
            // 
            // cmdCerrar
            // 
            this.cmdCerrar.BackgroundTexture = null;
            this.cmdCerrar.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cmdCerrar.DialogResult = System.Windows.Forms.DialogResult.None;
            this.cmdCerrar.DropDownLocation = new System.Drawing.Point(0, 0);
            this.cmdCerrar.DropDownVisible = false;
            this.cmdCerrar.Icon = ((System.Drawing.Image)(resources.GetObject("cmdCerrar.Icon")));
            resources.ApplyResources(this.cmdCerrar, "cmdCerrar");
            this.cmdCerrar.InvalidateStyles = false;
            this.cmdCerrar.Name = "cmdCerrar";
            this.cmdCerrar.StyleClick.BorderColor = System.Drawing.Color.Black;
            this.cmdCerrar.StyleClick.BorderWidth = 1;
            this.cmdCerrar.StyleClick.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmdCerrar.StyleClick.GradientInfo.Angle = 90;
            this.cmdCerrar.StyleClick.GradientInfo.Color1 = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(170)))), ((int)(((byte)(185)))));
            this.cmdCerrar.StyleClick.GradientInfo.Color2 = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
            this.cmdCerrar.StyleClick.GradientInfo.Style = ZBCommonControls.GradientStyle.RightShine;
            this.cmdCerrar.StyleClick.TextColor = System.Drawing.Color.Black;
            this.cmdCerrar.StyleDisabled.BorderColor = System.Drawing.Color.Black;
            this.cmdCerrar.StyleDisabled.BorderWidth = 1;
            this.cmdCerrar.StyleDisabled.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmdCerrar.StyleDisabled.GradientInfo.Angle = 90;
            this.cmdCerrar.StyleDisabled.GradientInfo.Color1 = System.Drawing.Color.White;
            this.cmdCerrar.StyleDisabled.GradientInfo.Color2 = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(170)))), ((int)(((byte)(185)))));
            this.cmdCerrar.StyleDisabled.GradientInfo.Style = ZBCommonControls.GradientStyle.TopShine;
            this.cmdCerrar.StyleDisabled.TextColor = System.Drawing.SystemColors.GrayText;
            this.cmdCerrar.StyleFocus.BorderColor = System.Drawing.Color.Black;
            this.cmdCerrar.StyleFocus.BorderWidth = 1;
            this.cmdCerrar.StyleFocus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmdCerrar.StyleFocus.GradientInfo.Angle = 90;
            this.cmdCerrar.StyleFocus.GradientInfo.Color1 = System.Drawing.Color.White;
            this.cmdCerrar.StyleFocus.GradientInfo.Color2 = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(170)))), ((int)(((byte)(185)))));
            this.cmdCerrar.StyleFocus.GradientInfo.Style = ZBCommonControls.GradientStyle.TopShine;
            this.cmdCerrar.StyleFocus.TextColor = System.Drawing.Color.Black;
            this.cmdCerrar.StyleNormal.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(126)))), ((int)(((byte)(190)))));
            this.cmdCerrar.StyleNormal.BorderWidth = 1;
            this.cmdCerrar.StyleNormal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmdCerrar.StyleNormal.GradientInfo.Angle = 90;
            this.cmdCerrar.StyleNormal.GradientInfo.Color1 = System.Drawing.Color.White;
            this.cmdCerrar.StyleNormal.GradientInfo.Color2 = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(170)))), ((int)(((byte)(185)))));
            this.cmdCerrar.StyleNormal.GradientInfo.Style = ZBCommonControls.GradientStyle.TopShine;
            this.cmdCerrar.StyleNormal.TextColor = System.Drawing.Color.Black;
            this.cmdCerrar.StyleOver.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(70)))), ((int)(((byte)(125)))));
            this.cmdCerrar.StyleOver.BorderWidth = 1;
            this.cmdCerrar.StyleOver.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmdCerrar.StyleOver.GradientInfo.Angle = 90;
            this.cmdCerrar.StyleOver.GradientInfo.Color1 = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.cmdCerrar.StyleOver.GradientInfo.Color2 = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(170)))), ((int)(((byte)(185)))));
            this.cmdCerrar.StyleOver.GradientInfo.Style = ZBCommonControls.GradientStyle.VerticalCenter;
            this.cmdCerrar.StyleOver.TextColor = System.Drawing.Color.Black;
            this.cmdCerrar.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.cmdCerrar.Click += new System.EventHandler(this.cmdCerrar_Click);
            // 
            // group1
            // 
            this.group1.BackColor = System.Drawing.Color.Transparent;
            this.group1.BackgroundTexture = null;
            this.group1.Controls.Add(this.txtDatabase);
            this.group1.Controls.Add(this.lblDatabase);
            this.group1.Controls.Add(this.cmdEscoger);
            this.group1.Controls.Add(this.txtPassword);
            this.group1.Controls.Add(this.txtUsuario);
            this.group1.Controls.Add(this.txtDireccion);
            this.group1.Controls.Add(this.cmbAutentificacion);
            this.group1.Controls.Add(this.cmbTipoServidor);
            this.group1.Controls.Add(this.lblContraseña);
            this.group1.Controls.Add(this.lblUsuario);
            this.group1.Controls.Add(this.lblDireccion);
            this.group1.Controls.Add(this.lblAutentifación);
            this.group1.Controls.Add(this.lblTipoServidor);
            this.group1.HeaderPosition = ZBCommonControls.Enums.HeaderPosition.Top;
            this.group1.HeaderSize = 16;
            this.group1.Icon = null;
            this.group1.InvalidateStyles = false;
            resources.ApplyResources(this.group1, "group1");
            this.group1.Name = "group1";
            this.group1.StyleDisabled.Body.Angle = 90;
            this.group1.StyleDisabled.Body.Color1 = System.Drawing.Color.WhiteSmoke;
            this.group1.StyleDisabled.Body.Color2 = System.Drawing.Color.Silver;
            this.group1.StyleDisabled.Body.Style = ZBCommonControls.GradientStyle.Vertical;
            this.group1.StyleDisabled.BorderColor = System.Drawing.Color.Gray;
            this.group1.StyleDisabled.BorderWidth = 1;
            this.group1.StyleDisabled.Header.Angle = 90;
            this.group1.StyleDisabled.Header.Color1 = System.Drawing.Color.Silver;
            this.group1.StyleDisabled.Header.Color2 = System.Drawing.Color.Black;
            this.group1.StyleDisabled.Header.Style = ZBCommonControls.GradientStyle.None;
            this.group1.StyleDisabled.ShowSeparator = true;
            this.group1.StyleDisabled.TextColor = System.Drawing.Color.Gray;
            this.group1.StyleNormal.Body.Angle = 90;
            this.group1.StyleNormal.Body.Color1 = System.Drawing.Color.Transparent;
            this.group1.StyleNormal.Body.Color2 = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(205)))), ((int)(((byte)(230)))));
            this.group1.StyleNormal.Body.Style = ZBCommonControls.GradientStyle.None;
            this.group1.StyleNormal.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(62)))), ((int)(((byte)(106)))), ((int)(((byte)(170)))));
            this.group1.StyleNormal.BorderWidth = 1;
            this.group1.StyleNormal.Header.Angle = 90;
            this.group1.StyleNormal.Header.Color1 = System.Drawing.Color.Transparent;
            this.group1.StyleNormal.Header.Color2 = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(205)))), ((int)(((byte)(230)))));
            this.group1.StyleNormal.Header.Style = ZBCommonControls.GradientStyle.None;
            this.group1.StyleNormal.ShowSeparator = false;
            this.group1.StyleNormal.TextColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(70)))), ((int)(((byte)(125)))));
            this.group1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // txtDatabase
            // 
            this.txtDatabase.AcceptsReturn = false;
            this.txtDatabase.AcceptsTab = false;
            this.txtDatabase.DataType = ZBCommonControls.TypeAllowed.Normal;
            this.txtDatabase.HideWhenDisabled = false;
            this.txtDatabase.InvalidateStyles = false;
            resources.ApplyResources(this.txtDatabase, "txtDatabase");
            this.txtDatabase.MaxLength = 80;
            this.txtDatabase.MultiLine = false;
            this.txtDatabase.Name = "txtDatabase";
            this.txtDatabase.PasswordChar = '\0';
            this.txtDatabase.ReadOnly = false;
            this.txtDatabase.ScapeChar = '\'';
            this.txtDatabase.ScrollBar = System.Windows.Forms.ScrollBars.None;
            this.txtDatabase.Separator = ZBCommonControls.DecimalCharacter.Comma;
            this.txtDatabase.StyleDisabled.BackColor = System.Drawing.Color.White;
            this.txtDatabase.StyleDisabled.BorderColor = System.Drawing.Color.Black;
            this.txtDatabase.StyleDisabled.BorderWidth = 1;
            this.txtDatabase.StyleDisabled.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.txtDatabase.StyleDisabled.GradientStyle = ZBCommonControls.GradientStyle.None;
            this.txtDatabase.StyleDisabled.TextColor = System.Drawing.Color.Black;
            this.txtDatabase.StyleError.BackColor = System.Drawing.Color.White;
            this.txtDatabase.StyleError.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(243)))), ((int)(((byte)(228)))));
            this.txtDatabase.StyleError.BorderWidth = 1;
            this.txtDatabase.StyleError.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.txtDatabase.StyleError.GradientStyle = ZBCommonControls.GradientStyle.None;
            this.txtDatabase.StyleError.TextColor = System.Drawing.Color.Black;
            this.txtDatabase.StyleFocused.BackColor = System.Drawing.Color.White;
            this.txtDatabase.StyleFocused.BorderColor = System.Drawing.Color.Orange;
            this.txtDatabase.StyleFocused.BorderWidth = 1;
            this.txtDatabase.StyleFocused.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.txtDatabase.StyleFocused.GradientStyle = ZBCommonControls.GradientStyle.None;
            this.txtDatabase.StyleFocused.TextColor = System.Drawing.Color.Black;
            this.txtDatabase.StyleNormal.BackColor = System.Drawing.Color.White;
            this.txtDatabase.StyleNormal.BorderColor = System.Drawing.Color.Black;
            this.txtDatabase.StyleNormal.BorderWidth = 1;
            this.txtDatabase.StyleNormal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.txtDatabase.StyleNormal.GradientStyle = ZBCommonControls.GradientStyle.None;
            this.txtDatabase.StyleNormal.TextColor = System.Drawing.Color.Black;
            // 
            // lblDatabase
            // 
            this.lblDatabase.AutoEllipsis = true;
            this.lblDatabase.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.lblDatabase, "lblDatabase");
            this.lblDatabase.Name = "lblDatabase";
            // 
            // cmdEscoger
            // 
            this.cmdEscoger.BackgroundTexture = null;
            this.cmdEscoger.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cmdEscoger.DialogResult = System.Windows.Forms.DialogResult.None;
            this.cmdEscoger.DropDownLocation = new System.Drawing.Point(0, 0);
            this.cmdEscoger.DropDownVisible = false;
            this.cmdEscoger.Icon = null;
            resources.ApplyResources(this.cmdEscoger, "cmdEscoger");
            this.cmdEscoger.InvalidateStyles = false;
            this.cmdEscoger.Name = "cmdEscoger";
            this.cmdEscoger.StyleClick.BorderColor = System.Drawing.Color.Black;
            this.cmdEscoger.StyleClick.BorderWidth = 1;
            this.cmdEscoger.StyleClick.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmdEscoger.StyleClick.GradientInfo.Angle = 90;
            this.cmdEscoger.StyleClick.GradientInfo.Color1 = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(209)))), ((int)(((byte)(246)))));
            this.cmdEscoger.StyleClick.GradientInfo.Color2 = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(234)))), ((int)(((byte)(254)))));
            this.cmdEscoger.StyleClick.GradientInfo.Style = ZBCommonControls.GradientStyle.RightShine;
            this.cmdEscoger.StyleClick.TextColor = System.Drawing.Color.Black;
            this.cmdEscoger.StyleDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(126)))), ((int)(((byte)(190)))));
            this.cmdEscoger.StyleDisabled.BorderWidth = 1;
            this.cmdEscoger.StyleDisabled.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmdEscoger.StyleDisabled.GradientInfo.Angle = 90;
            this.cmdEscoger.StyleDisabled.GradientInfo.Color1 = System.Drawing.Color.White;
            this.cmdEscoger.StyleDisabled.GradientInfo.Color2 = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(170)))), ((int)(((byte)(185)))));
            this.cmdEscoger.StyleDisabled.GradientInfo.Style = ZBCommonControls.GradientStyle.TopShine;
            this.cmdEscoger.StyleDisabled.TextColor = System.Drawing.SystemColors.GrayText;
            this.cmdEscoger.StyleFocus.BorderColor = System.Drawing.Color.Black;
            this.cmdEscoger.StyleFocus.BorderWidth = 1;
            this.cmdEscoger.StyleFocus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmdEscoger.StyleFocus.GradientInfo.Angle = 90;
            this.cmdEscoger.StyleFocus.GradientInfo.Color1 = System.Drawing.Color.White;
            this.cmdEscoger.StyleFocus.GradientInfo.Color2 = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(209)))), ((int)(((byte)(246)))));
            this.cmdEscoger.StyleFocus.GradientInfo.Style = ZBCommonControls.GradientStyle.TopShine;
            this.cmdEscoger.StyleFocus.TextColor = System.Drawing.Color.Black;
            this.cmdEscoger.StyleNormal.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(77)))), ((int)(((byte)(97)))), ((int)(((byte)(132)))));
            this.cmdEscoger.StyleNormal.BorderWidth = 1;
            this.cmdEscoger.StyleNormal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmdEscoger.StyleNormal.GradientInfo.Angle = 90;
            this.cmdEscoger.StyleNormal.GradientInfo.Color1 = System.Drawing.Color.White;
            this.cmdEscoger.StyleNormal.GradientInfo.Color2 = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(209)))), ((int)(((byte)(246)))));
            this.cmdEscoger.StyleNormal.GradientInfo.Style = ZBCommonControls.GradientStyle.TopShine;
            this.cmdEscoger.StyleNormal.TextColor = System.Drawing.Color.FromArgb(((int)(((byte)(77)))), ((int)(((byte)(97)))), ((int)(((byte)(132)))));
            this.cmdEscoger.StyleOver.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(70)))), ((int)(((byte)(125)))));
            this.cmdEscoger.StyleOver.BorderWidth = 1;
            this.cmdEscoger.StyleOver.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmdEscoger.StyleOver.GradientInfo.Angle = 90;
            this.cmdEscoger.StyleOver.GradientInfo.Color1 = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.cmdEscoger.StyleOver.GradientInfo.Color2 = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(209)))), ((int)(((byte)(246)))));
            this.cmdEscoger.StyleOver.GradientInfo.Style = ZBCommonControls.GradientStyle.VerticalCenter;
            this.cmdEscoger.StyleOver.TextColor = System.Drawing.Color.FromArgb(((int)(((byte)(77)))), ((int)(((byte)(97)))), ((int)(((byte)(132)))));
            this.cmdEscoger.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.cmdEscoger.Click += new System.EventHandler(this.cmdEscoger_Click);
            // 
            // txtPassword
            // 
            this.txtPassword.AcceptsReturn = false;
            this.txtPassword.AcceptsTab = false;
            this.txtPassword.DataType = ZBCommonControls.TypeAllowed.Normal;
            this.txtPassword.HideWhenDisabled = false;
            this.txtPassword.InvalidateStyles = false;
            resources.ApplyResources(this.txtPassword, "txtPassword");
            this.txtPassword.MaxLength = 80;
            this.txtPassword.MultiLine = false;
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.ReadOnly = false;
            this.txtPassword.ScapeChar = '\'';
            this.txtPassword.ScrollBar = System.Windows.Forms.ScrollBars.None;
            this.txtPassword.Separator = ZBCommonControls.DecimalCharacter.Comma;
            this.txtPassword.StyleDisabled.BackColor = System.Drawing.Color.White;
            this.txtPassword.StyleDisabled.BorderColor = System.Drawing.Color.Black;
            this.txtPassword.StyleDisabled.BorderWidth = 1;
            this.txtPassword.StyleDisabled.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.txtPassword.StyleDisabled.GradientStyle = ZBCommonControls.GradientStyle.None;
            this.txtPassword.StyleDisabled.TextColor = System.Drawing.Color.Black;
            this.txtPassword.StyleError.BackColor = System.Drawing.Color.White;
            this.txtPassword.StyleError.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(243)))), ((int)(((byte)(228)))));
            this.txtPassword.StyleError.BorderWidth = 1;
            this.txtPassword.StyleError.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.txtPassword.StyleError.GradientStyle = ZBCommonControls.GradientStyle.None;
            this.txtPassword.StyleError.TextColor = System.Drawing.Color.Black;
            this.txtPassword.StyleFocused.BackColor = System.Drawing.Color.White;
            this.txtPassword.StyleFocused.BorderColor = System.Drawing.Color.Orange;
            this.txtPassword.StyleFocused.BorderWidth = 1;
            this.txtPassword.StyleFocused.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.txtPassword.StyleFocused.GradientStyle = ZBCommonControls.GradientStyle.None;
            this.txtPassword.StyleFocused.TextColor = System.Drawing.Color.Black;
            this.txtPassword.StyleNormal.BackColor = System.Drawing.Color.White;
            this.txtPassword.StyleNormal.BorderColor = System.Drawing.Color.Black;
            this.txtPassword.StyleNormal.BorderWidth = 1;
            this.txtPassword.StyleNormal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.txtPassword.StyleNormal.GradientStyle = ZBCommonControls.GradientStyle.None;
            this.txtPassword.StyleNormal.TextColor = System.Drawing.Color.Black;
            // 
            // txtUsuario
            // 
            this.txtUsuario.AcceptsReturn = false;
            this.txtUsuario.AcceptsTab = false;
            this.txtUsuario.DataType = ZBCommonControls.TypeAllowed.Normal;
            this.txtUsuario.HideWhenDisabled = false;
            this.txtUsuario.InvalidateStyles = false;
            resources.ApplyResources(this.txtUsuario, "txtUsuario");
            this.txtUsuario.MaxLength = 80;
            this.txtUsuario.MultiLine = false;
            this.txtUsuario.Name = "txtUsuario";
            this.txtUsuario.PasswordChar = '\0';
            this.txtUsuario.ReadOnly = false;
            this.txtUsuario.ScapeChar = '\'';
            this.txtUsuario.ScrollBar = System.Windows.Forms.ScrollBars.None;
            this.txtUsuario.Separator = ZBCommonControls.DecimalCharacter.Comma;
            this.txtUsuario.StyleDisabled.BackColor = System.Drawing.Color.White;
            this.txtUsuario.StyleDisabled.BorderColor = System.Drawing.Color.Black;
            this.txtUsuario.StyleDisabled.BorderWidth = 1;
            this.txtUsuario.StyleDisabled.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.txtUsuario.StyleDisabled.GradientStyle = ZBCommonControls.GradientStyle.None;
            this.txtUsuario.StyleDisabled.TextColor = System.Drawing.Color.Black;
            this.txtUsuario.StyleError.BackColor = System.Drawing.Color.White;
            this.txtUsuario.StyleError.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(243)))), ((int)(((byte)(228)))));
            this.txtUsuario.StyleError.BorderWidth = 1;
            this.txtUsuario.StyleError.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.txtUsuario.StyleError.GradientStyle = ZBCommonControls.GradientStyle.None;
            this.txtUsuario.StyleError.TextColor = System.Drawing.Color.Black;
            this.txtUsuario.StyleFocused.BackColor = System.Drawing.Color.White;
            this.txtUsuario.StyleFocused.BorderColor = System.Drawing.Color.Orange;
            this.txtUsuario.StyleFocused.BorderWidth = 1;
            this.txtUsuario.StyleFocused.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.txtUsuario.StyleFocused.GradientStyle = ZBCommonControls.GradientStyle.None;
            this.txtUsuario.StyleFocused.TextColor = System.Drawing.Color.Black;
            this.txtUsuario.StyleNormal.BackColor = System.Drawing.Color.White;
            this.txtUsuario.StyleNormal.BorderColor = System.Drawing.Color.Black;
            this.txtUsuario.StyleNormal.BorderWidth = 1;
            this.txtUsuario.StyleNormal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.txtUsuario.StyleNormal.GradientStyle = ZBCommonControls.GradientStyle.None;
            this.txtUsuario.StyleNormal.TextColor = System.Drawing.Color.Black;
            // 
            // txtDireccion
            // 
            this.txtDireccion.AcceptsReturn = false;
            this.txtDireccion.AcceptsTab = false;
            this.txtDireccion.DataType = ZBCommonControls.TypeAllowed.Normal;
            this.txtDireccion.HideWhenDisabled = false;
            this.txtDireccion.InvalidateStyles = false;
            resources.ApplyResources(this.txtDireccion, "txtDireccion");
            this.txtDireccion.MaxLength = 80;
            this.txtDireccion.MultiLine = false;
            this.txtDireccion.Name = "txtDireccion";
            this.txtDireccion.PasswordChar = '\0';
            this.txtDireccion.ReadOnly = false;
            this.txtDireccion.ScapeChar = '\'';
            this.txtDireccion.ScrollBar = System.Windows.Forms.ScrollBars.None;
            this.txtDireccion.Separator = ZBCommonControls.DecimalCharacter.Comma;
            this.txtDireccion.StyleDisabled.BackColor = System.Drawing.Color.White;
            this.txtDireccion.StyleDisabled.BorderColor = System.Drawing.Color.Black;
            this.txtDireccion.StyleDisabled.BorderWidth = 1;
            this.txtDireccion.StyleDisabled.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.txtDireccion.StyleDisabled.GradientStyle = ZBCommonControls.GradientStyle.None;
            this.txtDireccion.StyleDisabled.TextColor = System.Drawing.Color.Black;
            this.txtDireccion.StyleError.BackColor = System.Drawing.Color.White;
            this.txtDireccion.StyleError.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(243)))), ((int)(((byte)(228)))));
            this.txtDireccion.StyleError.BorderWidth = 1;
            this.txtDireccion.StyleError.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.txtDireccion.StyleError.GradientStyle = ZBCommonControls.GradientStyle.None;
            this.txtDireccion.StyleError.TextColor = System.Drawing.Color.Black;
            this.txtDireccion.StyleFocused.BackColor = System.Drawing.Color.White;
            this.txtDireccion.StyleFocused.BorderColor = System.Drawing.Color.Orange;
            this.txtDireccion.StyleFocused.BorderWidth = 1;
            this.txtDireccion.StyleFocused.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.txtDireccion.StyleFocused.GradientStyle = ZBCommonControls.GradientStyle.None;
            this.txtDireccion.StyleFocused.TextColor = System.Drawing.Color.Black;
            this.txtDireccion.StyleNormal.BackColor = System.Drawing.Color.White;
            this.txtDireccion.StyleNormal.BorderColor = System.Drawing.Color.Black;
            this.txtDireccion.StyleNormal.BorderWidth = 1;
            this.txtDireccion.StyleNormal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.txtDireccion.StyleNormal.GradientStyle = ZBCommonControls.GradientStyle.None;
            this.txtDireccion.StyleNormal.TextColor = System.Drawing.Color.Black;
            // 
            // cmbAutentificacion
            // 
            this.cmbAutentificacion.DroppedDown = false;
            this.cmbAutentificacion.InvalidateStyles = false;
            resources.ApplyResources(this.cmbAutentificacion, "cmbAutentificacion");
            this.cmbAutentificacion.MaxDropDownItems = 8;
            this.cmbAutentificacion.Name = "cmbAutentificacion";
            this.cmbAutentificacion.SelectedIndex = -1;
            this.cmbAutentificacion.SelectedItem = null;
            this.cmbAutentificacion.StyleDisabled.BackColor = System.Drawing.Color.White;
            this.cmbAutentificacion.StyleDisabled.BorderColor = System.Drawing.Color.Black;
            this.cmbAutentificacion.StyleDisabled.BorderWidth = 1;
            this.cmbAutentificacion.StyleDisabled.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmbAutentificacion.StyleDisabled.GradientStyle = ZBCommonControls.GradientStyle.TopShine;
            this.cmbAutentificacion.StyleDisabled.TextColor = System.Drawing.Color.Black;
            this.cmbAutentificacion.StyleError.BackColor = System.Drawing.Color.White;
            this.cmbAutentificacion.StyleError.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(243)))), ((int)(((byte)(228)))));
            this.cmbAutentificacion.StyleError.BorderWidth = 1;
            this.cmbAutentificacion.StyleError.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmbAutentificacion.StyleError.GradientStyle = ZBCommonControls.GradientStyle.TopShine;
            this.cmbAutentificacion.StyleError.TextColor = System.Drawing.Color.Black;
            this.cmbAutentificacion.StyleFocused.BackColor = System.Drawing.Color.White;
            this.cmbAutentificacion.StyleFocused.BorderColor = System.Drawing.Color.Orange;
            this.cmbAutentificacion.StyleFocused.BorderWidth = 1;
            this.cmbAutentificacion.StyleFocused.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmbAutentificacion.StyleFocused.GradientStyle = ZBCommonControls.GradientStyle.TopShine;
            this.cmbAutentificacion.StyleFocused.TextColor = System.Drawing.Color.Black;
            this.cmbAutentificacion.StyleNormal.BackColor = System.Drawing.Color.White;
            this.cmbAutentificacion.StyleNormal.BorderColor = System.Drawing.Color.Black;
            this.cmbAutentificacion.StyleNormal.BorderWidth = 1;
            this.cmbAutentificacion.StyleNormal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmbAutentificacion.StyleNormal.GradientStyle = ZBCommonControls.GradientStyle.TopShine;
            this.cmbAutentificacion.StyleNormal.TextColor = System.Drawing.Color.Black;
            this.cmbAutentificacion.SelectedIndexChanged += new System.EventHandler(this.cmbAutentificacion_SelectedIndexChanged);
            // 
            // cmbTipoServidor
            // 
            this.cmbTipoServidor.DroppedDown = false;
            this.cmbTipoServidor.InvalidateStyles = false;
            this.cmbTipoServidor.Items.AddRange(new object[] {
            ((object)(this.icSQLServer)),
            ((object)(this.icMySQL)),
            ((object)(this.icOracle)),
            ((object)(this.icAccess))});
            resources.ApplyResources(this.cmbTipoServidor, "cmbTipoServidor");
            this.cmbTipoServidor.MaxDropDownItems = 8;
            this.cmbTipoServidor.Name = "cmbTipoServidor";
            this.cmbTipoServidor.SelectedIndex = -1;
            this.cmbTipoServidor.SelectedItem = null;
            this.cmbTipoServidor.StyleDisabled.BackColor = System.Drawing.Color.White;
            this.cmbTipoServidor.StyleDisabled.BorderColor = System.Drawing.Color.Black;
            this.cmbTipoServidor.StyleDisabled.BorderWidth = 1;
            this.cmbTipoServidor.StyleDisabled.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmbTipoServidor.StyleDisabled.GradientStyle = ZBCommonControls.GradientStyle.TopShine;
            this.cmbTipoServidor.StyleDisabled.TextColor = System.Drawing.Color.Black;
            this.cmbTipoServidor.StyleError.BackColor = System.Drawing.Color.White;
            this.cmbTipoServidor.StyleError.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(243)))), ((int)(((byte)(228)))));
            this.cmbTipoServidor.StyleError.BorderWidth = 1;
            this.cmbTipoServidor.StyleError.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmbTipoServidor.StyleError.GradientStyle = ZBCommonControls.GradientStyle.TopShine;
            this.cmbTipoServidor.StyleError.TextColor = System.Drawing.Color.Black;
            this.cmbTipoServidor.StyleFocused.BackColor = System.Drawing.Color.White;
            this.cmbTipoServidor.StyleFocused.BorderColor = System.Drawing.Color.Orange;
            this.cmbTipoServidor.StyleFocused.BorderWidth = 1;
            this.cmbTipoServidor.StyleFocused.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmbTipoServidor.StyleFocused.GradientStyle = ZBCommonControls.GradientStyle.TopShine;
            this.cmbTipoServidor.StyleFocused.TextColor = System.Drawing.Color.Black;
            this.cmbTipoServidor.StyleNormal.BackColor = System.Drawing.Color.White;
            this.cmbTipoServidor.StyleNormal.BorderColor = System.Drawing.Color.Black;
            this.cmbTipoServidor.StyleNormal.BorderWidth = 1;
            this.cmbTipoServidor.StyleNormal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmbTipoServidor.StyleNormal.GradientStyle = ZBCommonControls.GradientStyle.TopShine;
            this.cmbTipoServidor.StyleNormal.TextColor = System.Drawing.Color.Black;
            this.cmbTipoServidor.SelectedIndexChanged += new System.EventHandler(this.cmbTipoServidor_SelectedIndexChanged);
            this.cmbTipoServidor.Leave += new System.EventHandler(this.cmbTipoServidor_Leave);
            // 
            // icSQLServer
            // 
            this.icSQLServer.Image = null;
            resources.ApplyResources(this.icSQLServer, "icSQLServer");
            this.icSQLServer.Key = "SQL Server";
            // 
            // icMySQL
            // 
            this.icMySQL.Image = null;
            resources.ApplyResources(this.icMySQL, "icMySQL");
            this.icMySQL.Key = "MySQL";
            // 
            // icOracle
            // 
            this.icOracle.Image = null;
            resources.ApplyResources(this.icOracle, "icOracle");
            this.icOracle.Key = "Oracle";
            // 
            // icAccess
            // 
            this.icAccess.Image = null;
            resources.ApplyResources(this.icAccess, "icAccess");
            this.icAccess.Key = "Access";
            // 
            // lblContraseña
            // 
            this.lblContraseña.AutoEllipsis = true;
            this.lblContraseña.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.lblContraseña, "lblContraseña");
            this.lblContraseña.Name = "lblContraseña";
            // 
            // lblUsuario
            // 
            this.lblUsuario.AutoEllipsis = true;
            this.lblUsuario.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.lblUsuario, "lblUsuario");
            this.lblUsuario.Name = "lblUsuario";
            // 
            // lblDireccion
            // 
            this.lblDireccion.AutoEllipsis = true;
            this.lblDireccion.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.lblDireccion, "lblDireccion");
            this.lblDireccion.Name = "lblDireccion";
            // 
            // lblAutentifación
            // 
            this.lblAutentifación.AutoEllipsis = true;
            this.lblAutentifación.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.lblAutentifación, "lblAutentifación");
            this.lblAutentifación.Name = "lblAutentifación";
            // 
            // lblTipoServidor
            // 
            resources.ApplyResources(this.lblTipoServidor, "lblTipoServidor");
            this.lblTipoServidor.BackColor = System.Drawing.Color.Transparent;
            this.lblTipoServidor.Name = "lblTipoServidor";
            // 
            // frmConfigurador
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.group1);
            this.Controls.Add(this.cmdCerrar);
            this.Controls.Add(this.cmdTestear);
            this.Controls.Add(this.cmdAceptar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.GradientStart = System.Drawing.Color.White;
            this.MaximizeBox = false;
            this.Name = "frmConfigurador";
            this.Activated += new System.EventHandler(this.frmConfigurador_Activated);
            this.Load += new System.EventHandler(this.frmConfigurador_Load);
            this.group1.ResumeLayout(false);
            this.group1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    
        private ZBCommonControls.Button cmdAceptar;
        private ZBCommonControls.Button cmdTestear;
        private ZBCommonControls.Button cmdCerrar;
        private ZBCommonControls.Group group1;
        private System.Windows.Forms.Label lblContraseña;
        private System.Windows.Forms.Label lblUsuario;
        private System.Windows.Forms.Label lblDireccion;
        private System.Windows.Forms.Label lblAutentifación;
        private System.Windows.Forms.Label lblTipoServidor;
        private ZBCommonControls.ComboBox cmbTipoServidor;
        private ZBCommonControls.ComboBox cmbAutentificacion;
        private ZBCommonControls.ZBTextBox txtPassword;
        private ZBCommonControls.ZBTextBox txtUsuario;
        private ZBCommonControls.ZBTextBox txtDireccion;
        private ZBCommonControls.Button cmdEscoger;
        private ZBCommonControls.ZBTextBox txtDatabase;
        private System.Windows.Forms.Label lblDatabase;
        private ZBCommonControls.ImageComboItem icSQLServer;
        private ZBCommonControls.ImageComboItem icMySQL;
        private ZBCommonControls.ImageComboItem icOracle;
        private ZBCommonControls.ImageComboItem icAccess;
    }
}
