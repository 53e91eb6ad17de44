namespace BD.BackupClasses
{
    #region Using
	using System;
	using System.Collections.Generic;
	using System.IO;
    using System.Windows.Forms;
    using BDIDB = BD.IDB;
    using Microsoft.Deployment.Compression;
    using Microsoft.Deployment.Compression.Cab;
	using System.Drawing;

	using System.Drawing.Imaging;
    using System.Xml;
    using System.Linq;
	#endregion
	
	public class Backup
	{
		#region Constants

		private const string			TMP_EXTENSION = ".mel";
		private const char				splitter   = (char) 0x01;
		private const char				asignation = (char) 0x02;

		#endregion

		#region Events

		public delegate void BackupProgressHandler(object sender, BackupProgressEventArgs e);
		public delegate void BackupFinishHandler(object sender, BackupFinishEventArgs e);
		public delegate void BackupFailedHandler(object sender, BackupFailedEventArgs e);

		public event BackupProgressHandler BackupProgressCompany;
		public event BackupProgressHandler BackupProgressGroup;
		public event BackupProgressHandler BackupProgressTable;
		public event BackupProgressHandler BackupProgress;
		public event BackupFinishHandler BackupProgressFinished;
		public event BackupFailedHandler BackupProgressFatalError;

		#endregion

		#region Fields

		private DbManagerBase			m_manager;
		private bool					m_isComplete;

        /// <summary>
        /// Indica si se ha hecho un backup completo de la base de datos.
        /// </summary>
		public bool IsComplete { 
            
            get {
                return m_isComplete; 
            }
            set { 
                m_isComplete = value;
            } 
        }

		private readonly string			DIRECTORYTMP	= Path.GetTempPath();
		private readonly string			HEADER = "header.mel";

		#endregion

		#region Constructors

		public Backup(DbManagerBase manager)
		{
			m_manager = manager;
		}

		#endregion

        #region Private Backup Methods

        private int CalculatePercentage(int iteration, int total) {

            return iteration * 100 / total;
        }

        private static string EscapeSqlValue(string value) {

            return value == null ? null : value.Replace("'", "''");
        }

        private bool LoadCompanyName(string code, out string description) {

            BDIDB database = BDIDB.Create("SELECT Descripcion FROM EMPRESAS WHERE Codigo = '" + EscapeSqlValue(code) + "'");

            if (database.Read())
                description = database.GetString("Descripcion");
            else
                description = string.Empty;

            database.CloseReader();

            return !database.HasErrors;
        }

        private void SetHeader(string path, Dictionary<string, List<DbGroup>> listBackuped, bool isComplete) {

            XmlDocument sDoc = new XmlDocument();

            XmlNode root = sDoc.CreateElement("header");

            XmlNode file, company, group;
                
            XmlAttribute appVersionAttribute = sDoc.CreateAttribute("Version");
            appVersionAttribute.Value = string.Format("{0}", m_manager.LastVersionString);

            XmlAttribute dateAttribute = sDoc.CreateAttribute("Date");
            dateAttribute.Value = string.Format("{0}", DateTime.Now.ToLongDateString());

            XmlAttribute nFilesAttribute = sDoc.CreateAttribute("nFiles");
            nFilesAttribute.Value = string.Format("{0}", listBackuped.Count.ToString());

            XmlAttribute completeAttribute = sDoc.CreateAttribute("Complete");
            completeAttribute.Value = isComplete.ToString();

            root.Attributes.Append(appVersionAttribute);
            root.Attributes.Append(dateAttribute);
            root.Attributes.Append(nFilesAttribute);
            root.Attributes.Append(completeAttribute);

            foreach (KeyValuePair<string, List<DbGroup>> kvp in listBackuped) { 
                
                file = sDoc.CreateElement("File");

                XmlAttribute fileNameAttribute = sDoc.CreateAttribute("FileName");
                fileNameAttribute.Value = kvp.Key + TMP_EXTENSION;

                file.Attributes.Append(fileNameAttribute);

                company = sDoc.CreateElement("Company");

                XmlAttribute codeAttribute = sDoc.CreateAttribute("Code");
                codeAttribute.Value = kvp.Key;

                company.Attributes.Append(codeAttribute);

                XmlAttribute nameAttribute = sDoc.CreateAttribute("Name");

                string description;

                if (!this.LoadCompanyName(codeAttribute.Value, out description))
                    MessageBox.Show(BDIDB.Err.Description, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);

                nameAttribute.Value = description;

                company.Attributes.Append(nameAttribute);

                foreach (DbGroup group_ in kvp.Value) { 
                    
                    group = sDoc.CreateElement(group_.ToString());

                    company.AppendChild(group);
                }

                file.AppendChild(company);

                root.AppendChild(file);
            }

            if (isComplete) {

                file = sDoc.CreateElement("System");

                XmlAttribute fileNameAttribute = sDoc.CreateAttribute("SystemFile");
                fileNameAttribute.Value = "system.mel";

                file.Attributes.Append(fileNameAttribute);

                root.AppendChild(file);
            }

            sDoc.AppendChild(root);

            sDoc.Save(path);
        }

        private bool BackupSystemData(string tmpSystemData) {
            
            // Buscamos la instancia de (la tabla) users

            DbTable systemUsersTable = null;

            DbTable[] systemTables = m_manager.GetTablesByGroup(DbGroup.System).ToArray();

            for (int i = 0; i < systemTables.Length; i++) {

                if (systemTables[i].TableName == "users") { 

                    systemUsersTable = systemTables[i];

                    break;
                }
            }

            IEnumerable<string> duplicates = (from column in systemUsersTable.Columns 
                                              group column by column.Name into g 
                                              where g.Count() > 1
                                              select g.First().Name);

            var columnsToIgnore = from column in systemUsersTable.Columns
                                  where column.DataType == DbType.Autonumeric || column.IsObsolete
                                  select column.Name;

            columnsToIgnore = columnsToIgnore.Where(x => !duplicates.Contains(x));

            return WriteBackupSystemData(columnsToIgnore.ToArray());
        }

        private bool WriteBackupSystemData(string[] columnsToIgnore) {

            StreamWriter fileToWrite =  new StreamWriter(DIRECTORYTMP + "system.mel");

            BDIDB database = BDIDB.Create("SELECT * FROM users WHERE root = '1'");

            string fieldName = string.Empty;

            while (database.Read()) {

                string value = string.Empty;
                bool added = false;

                for (int i = 0; i < database.FieldCount; i++) {

                    string[] ignoredColumns = columnsToIgnore.ToArray();

                    fieldName = database.GetFieldName(i);

                    if (!ignoredColumns.Contains(fieldName)) {

                        value = this.ReadData(database, fieldName);

                        if (!string.IsNullOrEmpty(value)) {

                            fileToWrite.Write(fieldName);
                            fileToWrite.Write(asignation);
                            fileToWrite.Write(value);
                            fileToWrite.Write(splitter);

                            added = true;
                        }
                    }
                }

                if (added)
                    fileToWrite.WriteLine();
            }

            database.CloseReader();

            if (!database.HasErrors) {

                fileToWrite.WriteLine(splitter);

                fileToWrite.Flush();
                fileToWrite.Close();
            }
            else {

                return false;
            }

            return true;
        }

        #endregion

		#region Externally Visible Methods

		/// <summary>
		/// Obtiene el nombre asociado a un grupo concreto de tablas de la BBDD.
		/// </summary>
		/// <param name="group">El grupo del que se desea obtener el nombre.</param>
		/// <returns>Un string con el nombre del grupo.</returns>
		public string GetGroupName(DbGroup group)
		{
			switch(group)
			{
				case (DbGroup.AccessPunches):return DB.Texts.TableNames.AccessPunches;
				case (DbGroup.AttenandancePunches):return DB.Texts.TableNames.AttenandancePunches;
				case (DbGroup.Calendars):return DB.Texts.TableNames.Calendars;
				case (DbGroup.Centre):return DB.Texts.TableNames.Centre;
				case (DbGroup.Closure):return DB.Texts.TableNames.Closure;
				case (DbGroup.Department):return DB.Texts.TableNames.Department;
				case (DbGroup.Employees):return DB.Texts.TableNames.Employees;
				case (DbGroup.Events):return DB.Texts.TableNames.Events;	
				case (DbGroup.Logs):return DB.Texts.TableNames.Logs;
				case (DbGroup.Payroll):return DB.Texts.TableNames.Payroll;
				case (DbGroup.Petitions):return DB.Texts.TableNames.Petitios;
				case (DbGroup.Profiles):return DB.Texts.TableNames.Profiles;
				case (DbGroup.ReportTemplates):return DB.Texts.TableNames.ReportTemplates;
				case (DbGroup.Terminals):return DB.Texts.TableNames.Terminals;
				case (DbGroup.Workdays):return DB.Texts.TableNames.Workdays;
				case (DbGroup.System):return DB.Texts.TableNames.System;
                case (DbGroup.Visitors): return DB.Texts.TableNames.Visitors;
                case (DbGroup.AttendancePhotos): return DB.Texts.TableNames.AttendancePhotos;
				default:return string.Empty;
			}

		}
		/// <summary>
		/// Este método genera un backup de los datos de la aplicación para las compañías especificadas.
		/// También se incluyen datos comunes en todos los backups (Las tablas de cuentas privadas y de usuarios)
		/// </summary>
		/// <param name="path">La ruta donde se quiere guardar el fichero de backup.</param>
		/// <param name="tablesToBackup">Las tablas que se deben incluir en el fichero de backup.</param>
		/// <returns>Si se ha podido generar el backup correctamente.</returns>
        public bool GenerateBackup(string path, Dictionary<string, List<DbGroup>> tablesToBackup, bool complete) {
			
            #region Declarations

            string[] files;
            
            // Ficheros temporales
            List<string> listFilesToZip = new List<string>();

            Dictionary<string, List<DbGroup>> failedGroups = new Dictionary<string, List<DbGroup>>();

            Dictionary<string, List<DbGroup>> successGroups = new Dictionary<string, List<DbGroup>>();

            int primaryProgress = 0;
			int secondaryProgress = 0;

            bool successBackup = true;
            
            bool listChanged = false;

            // Ruta del fichero cabecera
            string pathToHeader = this.DIRECTORYTMP + this.HEADER;

            files = new string[] { pathToHeader };

            listFilesToZip.AddRange(files);

            #endregion

            foreach (KeyValuePair<string, List<DbGroup>> kvp in tablesToBackup) {

                if (this.BackupProgressCompany !=  null)
                    this.BackupProgressCompany(this, new  BackupProgressEventArgs(string.Format(DB.Texts.BackupTexts.GeneratingCompanyBackup, kvp.Key), primaryProgress));

                List<DbGroup> groupList = kvp.Value;
                List<DbGroup> failedList;
                
                // Ruta del fichero donde se copiarán los datos.
                string pathToCompanyBackup = this.DIRECTORYTMP + kvp.Key + TMP_EXTENSION;

                files = new string[] { pathToCompanyBackup };

                successBackup = this.BackupCompany(pathToCompanyBackup, kvp.Key, ref groupList, out failedList);

                if (groupList != null)
                    successGroups.Add(kvp.Key, groupList);

                if (failedList != null && failedList.Count != 0) { 
                    
                    listChanged = true;

                    failedGroups.Add(kvp.Key, failedList);
                }

                if (successBackup)
                    listFilesToZip.AddRange(files);

                ++secondaryProgress;

                if (this.BackupProgressCompany != null) {
                    
                    primaryProgress = this.CalculatePercentage(secondaryProgress, tablesToBackup.Count);
                    this.BackupProgressCompany(this, new BackupProgressEventArgs(string.Format(DB.Texts.BackupTexts.GeneratingCompanyBackup, kvp.Key), primaryProgress));
                }
            }

            try {

                if (complete) { 
                        
                    // Ruta del fichero de system.
                    string pathToSystemDataBackup = this.DIRECTORYTMP + "system.mel";

                    string[] systemDataBackup = new string[] { pathToSystemDataBackup };

                    successBackup = this.BackupSystemData(pathToSystemDataBackup);
                        
                    if (successBackup) {
                                listFilesToZip.AddRange(systemDataBackup);
                    }
                    else  { 

                        throw new ApplicationException(BDIDB.Err.Description);
                    }
                }
                
                this.SetHeader(pathToHeader, successGroups, complete);

                this.Compress(listFilesToZip, path);

                if (this.BackupProgressFinished != null)
                    this.BackupProgressFinished(this, new BackupFinishEventArgs(failedGroups, successGroups, listChanged));

                return true;
            }
            catch (Exception e) {

                if (this.BackupProgressFatalError != null)
                    this.BackupProgressFatalError(this, new BackupFailedEventArgs(e.Message));

                listChanged = true;

                if (this.BackupProgressFinished != null)
                    this.BackupProgressFinished(this, new BackupFinishEventArgs(failedGroups, successGroups, listChanged));

                return false;
            }
		}
		/// <summary>
        /// Este método copia en un fichero los datos indicados en la lista para una compañía.
        /// </summary>
        /// <param name="path">Ruta del fichero temporal a crear.</param>
        /// <param name="company">Código de la compañía.</param>
        /// <param name="companyGroups">Los grupos que se desean copiar.</param>
        /// <param name="failedGroups">Los grupos que han sido omitidos del copiado.</param>
        /// <returns>True si ha sido posible copiar todos los datos de los grupos especificados. False en caso contrario.</returns>
        public bool BackupCompany(string path, string company, ref List<DbGroup> companyGroups, out List<DbGroup> failedGroups) {

            #region Initialize Variables

            StreamWriter file = null;
            List<DbGroup> groupsToAdd = null;

            bool successAccesToFile = Utils.Functions.OpenFile(path, out file, false); 
            bool success = true;

            int i = 0;
            int _count = companyGroups.Count;
            
            int p = 0;
            
            #endregion

            if (successAccesToFile) {
             
                groupsToAdd = new List<DbGroup>();

                // Valor que nos informa de la compañía de los datos volcados.
                file.WriteLine("Compañía:" + company);

                
                foreach (DbGroup group in companyGroups) {

                    if (this.BackupProgressGroup != null)
                        this.BackupProgressGroup(this, new BackupProgressEventArgs(string.Format(DB.Texts.BackupTexts.GeneratingTableBackup, this.GetGroupName(group)), p));

                    success = this.BackupGroup(file, company, group);

                    if (!success)
                        groupsToAdd.Add(group);
                    
                    ++i;

                    if (this.BackupProgressGroup != null) {

                        p = this.CalculatePercentage(i, _count);
                        this.BackupProgressGroup(this, new BackupProgressEventArgs(string.Format(DB.Texts.BackupTexts.GeneratingTableBackup,this.GetGroupName(group)),p));
                    }
                }

                for (int j = 0; j < groupsToAdd.Count; j++) {

                    companyGroups.Remove(groupsToAdd[j]);
                }

                if (companyGroups.Count == 0)
                    successAccesToFile = false;

                // Cerramos el fichero.
                file.Close();
                file.Dispose();
            }
            else {

                successAccesToFile = false;
            }

            failedGroups = groupsToAdd;

            return successAccesToFile;
        }

        /// <summary>
		/// Este método copia en un fichero los datos indicados en la lista para un grupo
		/// </summary>
		/// <param name="sw">El fichero donde se copiarán los datos.</param>
		/// <param name="companyId">Código de la compañía.</param>
		/// <param name="group">El grupo de tablas que se desea copiar.</param>
		/// <returns>True si ha sido posible copiar todos los datos de las tablas especificadas. False en caso contrario.</returns>
        public bool BackupGroup(StreamWriter sw, string companyId, DbGroup group)
        {

            #region Initialize Variables

            bool success = true;

            DbTable[] tables = m_manager.GetTablesByGroup(group).ToArray();

            #endregion

            for (int i = 0; success && i < tables.Length; i++) {

                if (BackupProgressTable != null) {

                    int s = this.CalculatePercentage(i, tables.Length);
                    this.BackupProgressTable(this, new BackupProgressEventArgs(this.GetGroupName(group), s));
                }

                IEnumerable<string> duplicates = (from column in tables[i].Columns
                                                  group column by column.Name into g
                                                  where g.Count() > 1
                                                  select g.First().Name);

                var columnsToIgnore = from column in tables[i].Columns
                                      where column.DataType == DbType.Autonumeric || column.IsObsolete
                                      select column.Name;

                columnsToIgnore = columnsToIgnore.Where(x => !duplicates.Contains(x));

                try { 
                    
                    success = this.WriteData(sw, tables[i].TableName, columnsToIgnore.ToArray(), companyId);
                }
                catch (Exception) {

                    success = false;
                }
            }

            if (this.BackupProgressTable != null)
                this.BackupProgressTable(this, new BackupProgressEventArgs(this.GetGroupName(group), 100));

            if (success)                    
                sw.Flush();

            return success;
		}
		/// <summary>
		/// Este método copia en un fichero los datos indicados en la lista para una tabla.
		/// </summary>
		/// <param name="file">El fichero donde se copiarán los datos.</param>
		/// <param name="table">La tabla de la que se obtienen los datos.</param>
		/// <param name="ignoredFields">Los campos que se deben ignorar.</param>
		/// <param name="companyId">El código de la compañía de la que se quieren obtener los datos.</param>
		/// <returns></returns>
		public bool WriteData(StreamWriter file, string table, string[] ignoredFields, string companyId)
		{
			string fieldName = string.Empty;
			
            BDIDB database = BDIDB.Create(this.GetSqlQuery(table, companyId, false));
			
            file.WriteLine("Tabla:{0}", table);
			
            while (database.Read()) {
				
                string value = null;
				bool write = false;
				for (int i=0; i<database.FieldCount; i++)
				{
					fieldName=database.GetFieldName(i);
					if (!ignoredFields.Contains(fieldName))
					{
						value=ReadData(database, fieldName);
						
                        if (!string.IsNullOrEmpty(value))
						{
							file.Write(fieldName);
							file.Write(asignation);
							file.Write(value);
							file.Write(splitter);
							write=true;
						}
					}
				}
				if (write)
					file.WriteLine();
			}
			file.WriteLine(splitter);

			database.CloseReader();
			
			return !database.HasErrors;
		}
		#endregion

		#region Restore Methods		

		/// <summary>
		/// Este método es llamado por GenerateBackup, y se encarga de comprimir en un fichero 
		/// el conjunto de fichero temporales indicados.
		/// </summary>
		/// <param name="files">Los ficheros a añadir en el paquete comprimido.</param>
		/// <param name="path">La ruta del paquete comprimido que se quiere crear.</param>
		private void Compress(IList<string> files, string path)
		{
			// Instanciamos le fichero comprimido de salida.
            CabInfo compression = new CabInfo(path);
			
            if (this.BackupProgressCompany != null)
                this.BackupProgressCompany.Invoke(this, new BackupProgressEventArgs(DB.Texts.BackupTexts.CompressingFiles, 0));

            compression.PackFiles(null, files, null, CompressionLevel.Min, this.BackupProgressEventInternal);

            if (this.BackupProgressCompany != null)
                this.BackupProgressCompany.Invoke(this, new BackupProgressEventArgs(DB.Texts.BackupTexts.CompressingFiles, 99));
		}
		private int compression_evUpdateStatus(int u32_FolderPercent)
		{
			BackupProgressGroup(
						this,
						new BackupProgressEventArgs(string.Empty, u32_FolderPercent));
			return 0;
		}
		/// <summary>
		/// Este método construye la sentencia SQL necesaria para obtener todos los datos vigentes 
		/// en la aplicación pertenecientes a la tabla y compañía indicadas.
		/// </summary>
		/// <param name="table">Tabla de la que se quieren obtener los datos.</param>
		/// <param name="companyId">Código de la compañía de la que se quieren obtener los datos.</param>
		/// <returns>La sentencia SQL solicitada.</returns>
		private string GetSqlQuery(string table, string companyId, bool isComplete)
		{
            switch (table) { 

                case "privileges_terminals":
                case "privileges_companies":
                    return string.Format("SELECT * FROM {0} WHERE id IN (SELECT id FROM users WHERE companyId = '{1}')", table, EscapeSqlValue(companyId));
                case "users":
                    if (isComplete)
                        return string.Format("SELECT * FROM {0}", table);
                    else
                        return string.Format("SELECT * FROM {0} WHERE companyId = '{1}' AND root = '0'", table, EscapeSqlValue(companyId));
                case "EMPRESAS":
                    if (isComplete)
                        return string.Format("SELECT * FROM {0}", table);
                    else
                        return string.Format("SELECT * FROM {0} WHERE Codigo = '{1}'", table, EscapeSqlValue(companyId));
                default:
                    return string.Format("SELECT * FROM {0}", table + companyId);
            }
		}

		/// <summary>
		/// Este método lee el valor del campo field en la tabla actual de dr,
		/// dependiendo del tipo de datos que contiene.
		/// </summary>
		/// <param name="dr">ElIDataReader que se está utilizando.</param>
		/// <param name="field">El campo del que se quiere obtener el resultado.</param>
		/// <returns>El valor del campo (del tipo que contiene) en formato string.</returns>
		private string ReadData(BDIDB dr, string field)
		{
			switch (dr.GetData(field).GetType().ToString())
			{
				case ("System.String"):return dr.GetString(field);
				case ("System.Boolean"): if (dr.GetBool(field))return "1"; else return "0";
				case ("System.Double"):return dr.GetData(field).ToString().Replace(",",".");										   
				case ("System.Byte"):return dr.GetInt(field).ToString();
				case ("System.Byte[]"):return ImageToBase64(dr.GetFoto(field), ImageFormat.Jpeg);
				default: return  dr.GetData(field).ToString();
			}
		}
		/// <summary>
		/// Convierte una imagen en una cadena en base64 (sólo utilizado para el backup).
		/// </summary>
		/// <param name="image">La imagen a convertir.</param>
		/// <param name="format">El formato a emplear a la hora de guardar la imagen.</param>
		/// <returns>Cadena de carácteres base64.</returns>
		public string ImageToBase64(Image image, ImageFormat format)
		{
			if (image == null)				
                return string.Empty;

			using (MemoryStream outputStream = new MemoryStream())			
            {
				image.Save(outputStream, format);

				byte [] baseImageString = outputStream.ToArray();
				string base64Str=Convert.ToBase64String(baseImageString);
				return base64Str;
			}
		}
		/// <summary>
		/// Este método comprueba que la cabecera del fichero de backup es válida (es un fichero para esta aplicación).
        /// </summary>
        /// <param name="sr">El StreamReader que contiene el fichero  a abrir.</param>
		/// <returns>True si la cabecera del fichero es válida. False en caso contrario.</returns>
        private bool ValidateHeader(StreamReader sr)
        {
            bool success = false;

            string line;

            try{

                sr.BaseStream.Position = 0;

                line = sr.ReadLine();

                success = true;

                if (string.IsNullOrEmpty(line) || line != "<" + m_manager.ApplicationName + " backup file>") { 
                    
                    LaunchBackupProgressFatalError(DB.Texts.BackupTexts.InvalidBackupFileFormat);
                    success = false;
                }
            }
            catch ( Exception e ){

                LaunchBackupProgressFatalError(e.Message);
            }

            if (success) { 
                
                line = sr.ReadLine();

                if (line != string.Format("<Database version={0}>", m_manager.LastVersionString))
                    MessageBox.Show(DB.Texts.BackupTexts.DatabaseVersion);
            }

            if (success) { 

                line = sr.ReadLine();
                success = line.StartsWith("<Backup date=");
            }

            return success;
        }

        private int CountCompanies(List<BackupRestoreInfo> list) {

            List<string> companyCode = new List<string>();

            bool isInList = false;            

            for (int i = 0; i < list.Count; i++) {

                for (int j = 0; j < companyCode.Count; j++) {

                    if (companyCode[j] == list[i].Source)
                        isInList = true;
                }

                if (!isInList)
                    companyCode.Add(list[i].Source);

                isInList = false;
            }

            return companyCode.Count;
        }

		#endregion

		#region External Restore Methods

        private void BackupProgressEventInternal(object sender, Microsoft.Deployment.Compression.ArchiveProgressEventArgs e) {

            if (this.BackupProgress != null)
                this.BackupProgress(this, new BackupProgressEventArgs(string.Empty, (int)(e.FileBytesProcessed * 100 / e.TotalFileBytes)));
        }

        /// <summary>
		/// Este método lee un fichero de backup de la aplicación y, según las tablas y grupos seleccionados copia los datos en la base de datos.
		/// </summary>
		/// <param name="list">Lista de todas las tablas (con su información asociada)</param>
		/// <param name="path">Ruta del fichero comprimido temporal</param>
        public void RestoreBackUp(List<BackupRestoreInfo> list, string path, double backupVersion)
        {
            #region Initialize Variables

            CabInfo compressedFile = new CabInfo(path);

            XmlDocument document = new XmlDocument();

            string pathToHeader = this.DIRECTORYTMP + HEADER;

            string fileName;
            string source = string.Empty;

            List<BackupRestoreInfo> elementsToRestore;
            BackupRestoreInfo backupInstance;

            int pBarValueR = 0;
            int pBarValueG = 0;

            int totalCompanies;
            
            bool isTransactionCommited = false;
            #endregion

            totalCompanies = CountCompanies(list);

            compressedFile.Unpack(this.DIRECTORYTMP, this.BackupProgressEventInternal);

            document.Load(pathToHeader);

            fileName = string.Empty;
            source = string.Empty;

            if (list != null)
            {
                while (list.Count != 0)
                {
                    elementsToRestore = new List<BackupRestoreInfo>();

                    backupInstance = list[0];

                    for (int i = 0; i < list.Count; i++)
                    {
                        if (backupInstance.Destination == list[i].Destination)
                        {
                            if (backupInstance.Source == list[i].Source)
                            {
                                elementsToRestore.Add(list[i]);
                                list.RemoveAt(i);
                                i--;
                            }

                        }
                    }

                    if (this.BackupProgressCompany != null)
                        this.BackupProgressCompany(this, new BackupProgressEventArgs(string.Format(DB.Texts.BackupTexts.RestoringCompanyBackup, elementsToRestore[0].Source), pBarValueG));

                    foreach (XmlNode node in document.DocumentElement.ChildNodes)
                    {

                        if (node.Name == "File")
                        {

                            foreach (XmlAttribute attribute in node.ChildNodes[0].Attributes)
                            {

                                if (attribute.Name == "Code")
                                {

                                    source = attribute.Value;
                                }
                            }

                            if (source == backupInstance.Source)
                            {

                                foreach (XmlAttribute attribute in node.Attributes)
                                {

                                    if (attribute.Name == "FileName")
                                    {
                                        fileName = attribute.Value;
                                    }
                                }
                            }
                        }
                    }

                    if (!this.RestoreCompanyFromBackup(elementsToRestore, DIRECTORYTMP + fileName, backupVersion))
                    {
                        isTransactionCommited = true;
                    }

                    ++pBarValueR;

                    if (this.BackupProgressCompany != null)
                    {

                        pBarValueG = this.CalculatePercentage(pBarValueR, totalCompanies);
                        this.BackupProgressCompany(this, new BackupProgressEventArgs(string.Format(DB.Texts.BackupTexts.RestoringCompanyBackup, elementsToRestore[0].Source), pBarValueG));
                    }
                }

                foreach (XmlNode node in document.DocumentElement.ChildNodes)
                {

                    if (node.Name == "System")
                    {

                        string systemDataFile = node.Attributes[0].Value;

                        // La BBDD está completa. 
                        if (this.IsComplete) { 

                            if (!this.RestoreSystemData(systemDataFile)) {

                                LaunchBackupProgressFatalError(BDIDB.Err.Description);
                            }
                        }
                    }
                }

                if (this.BackupProgressFinished != null)
                {
                    if (isTransactionCommited)
                    {
                        LaunchBackupProgressFatalError(BDIDB.Err.Description);
                    }

                    this.BackupProgressFinished(this, new BackupFinishEventArgs(null, null, isTransactionCommited));
                }
            }
            else
            {
                LaunchBackupProgressFatalError(DB.Texts.BackupTexts.EmptyTableList);
                this.BackupProgressFinished(this, new BackupFinishEventArgs(null, null, isTransactionCommited));
            }
        }

        private bool RestoreSystemData(string nameFile) {

            string file = this.DIRECTORYTMP + nameFile;

            StreamReader fileToRead = new  StreamReader(file);

            string lines = string.Empty;
            string[] values;

            string[] valuesArray;

            List<string> listColumns = new List<string>();
            List<string> listValues = new List<string>();

            int field = 0;
            int i = 0;

            List<DbTable> tables = this.m_manager.SystemTables;
            
            DbTable usersTable = null;

            BDIDB database = BDIDB.Create();

            for (int j = 0; j < tables.Count; j++) {

                if (tables[j].TableName == "users")
                    usersTable = tables[j];
            }

            var columns = from column in usersTable.Columns
                          where !column.IsObsolete
                          select column.Name;

            bool success = true;

            while (success && fileToRead.Peek() > 1) { 

                lines = fileToRead.ReadLine();

                while (lines[lines.Length - 1] !=  splitter && fileToRead.Peek() > 1) {

                    lines = lines + "\r\n" + fileToRead.ReadLine();
                }
 
                values = lines.Split(splitter);

                field = 0;

                listColumns.Clear();
                listValues.Clear();

                for (i = 0; i < values.Length; i++) {

                    valuesArray = values[i].Split(asignation);

                    if (valuesArray.Length == 2  && !string.IsNullOrEmpty(valuesArray[1]) && columns != null && columns.Contains(valuesArray[0])) {

                        listColumns.Add(valuesArray[0]);
                        listValues.Add(valuesArray[1].Replace("[line]", "\r\n"));

                        field++;
                    }
                }

                if (field != 0)
                    success = database.TransactionSave(usersTable.TableName, listColumns.ToArray(), listValues.ToArray());

                if (success)
                    success = database.CommitTransaction();

                if (!success)
                    database.RollbackTransaction();
            }

            return success;
        }

        private bool RestoreCompanyFromBackup(List<BackupRestoreInfo> tables, string path, double backupVersion)
        {
            #region Initialize Variables

            BDIDB database = BDIDB.Create();

            List<DbTable> databaseTables = m_manager.Tables;
            List<DbTable> databaseSystemTables = this.m_manager.SystemTables;

            StreamReader file = null;

            string lines = string.Empty;

            bool success = Utils.Functions.OpenFile(path, out file);
            bool foundGroup = false;
            bool tablesRebuilt = false;

            DbGroup auxGroup = DbGroup.None;
            List<DbGroup> restoredGroups = new List<DbGroup>();

            string dbCompanyCode = tables[0].Destination;

            int restoredValue = 0;
            
            int max = tables.Count;
            int valuePbar = 0;

            #endregion

            if (success)
                success = tablesRebuilt = this.SetupDatabaseAccordingToVersion(tables, backupVersion, dbCompanyCode);

            string[] values;

            while (success && file.Peek() != -1){

                lines = file.ReadLine();
                values = lines.Split(':');
				
				if (values[0] == "Tabla"){

                    DbTable table;
                    DbGroup group;

                    // Si la tabla se encuentra en el lado cliente. 
                    if (databaseTables.Exists(x => x.GetOldTableName(backupVersion) == values[1])){

                        table = databaseTables.Single(x => x.GetOldTableName(backupVersion) == values[1]);

                        // Get current group
                        group = databaseTables.First(x => x.GetOldTableName(backupVersion) == values[1]).DatabaseGroup;
					}
                    // Buscamos la tabla de sistema.
                    else if (databaseSystemTables.Exists(x => x.TableName == values[1])) {

                        table = databaseSystemTables.Single(x => x.TableName == values[1]);

                        // Get current group
                        group = databaseSystemTables.First(x => x.TableName == values[1]).DatabaseGroup;
                    }
                    // En el lado cliente no existe esa tabla.
                    else {

                        continue;
                    }

					// Si hay cambio de grupo.
					if (group != auxGroup ) {
                        
                            foundGroup = false;

                            auxGroup = group;

                            for (int i = 0; !foundGroup && i < tables.Count; i++){

                                if (tables[i].Group == auxGroup) {

                                    foundGroup = true;

                                    if (BackupProgressGroup != null) {

                                        valuePbar = CalculatePercentage(restoredValue, max);
                                        BackupProgressGroup(this, new BackupProgressEventArgs(string.Format(DB.Texts.BackupTexts.RestoringTableBackup, GetGroupName(auxGroup)), valuePbar));
                                    }
                                }
                            }
                        }

					// Si la tabla se tiene que copiar.
					if (foundGroup){
                            
                        if (!restoredGroups.Contains(group)) {

                            restoredGroups.Add(group);
                            ++restoredValue;
                        }

                        try
                        {
                            var columns = from column in table.Columns
                                          where column.DataType != DbType.Autonumeric && column.Version <= backupVersion && (!column.IsObsolete || column.ObsoletedInVersion >= backupVersion)
                                          select column.Name.ToUpper();

                            if (success) { 

                                if (columns.Count() == 0)
                                    success = this.RestoreTable(ref file, table.TableName, dbCompanyCode, database);
                                else
                                    success = this.RestoreTable(ref file, table.TableName, columns.ToArray(), dbCompanyCode, database);
                            }
                        }
                        catch (Exception e)
                        {
                            BDIDB.Err.Description = e.Message;
                            success = false;
                        }
                    }
                }
            }

            // Actualizar última versión: the tables rebuilt at the backup's version are brought up to
            // date, even when their data failed; without the rebuild nothing changed.
            if (tablesRebuilt)
                this.m_manager.UpdateVersion(dbCompanyCode, backupVersion);

            file?.Close();
            file?.Dispose();
			
			return success;
        }

        private bool SetupDatabaseAccordingToVersion(List<BackupRestoreInfo> tables, double backupVersion, string companyId) {
            
            // Instancia de base de datos.
            BDIDB tsql = BDIDB.Create();

            // Versión de la base de datos
            double databaseVersion = 1.00;
            
            tsql.Query(string.Format("SELECT * FROM EMPRESAS WHERE Codigo = '{0}'", EscapeSqlValue(companyId)));

            if (tsql.Read())
                databaseVersion = ExtensionMethods.StringExtensions.ToDouble(tsql.GetString("UltimaVersion"));

            tsql.CloseReader();
            bool success = !tsql.HasErrors;
            bool deleteSystemData = false;
            
            // Obtención de todos los grupos de tablas o de sistema a restaurar.
            List<DbGroup> groups = tables.Select(t => t.Group).Distinct().ToList();

            for (int i = 0; success && i < groups.Count; i++) {
                
                DbGroup group = groups[i];

                success = this.m_manager.DeleteGroupTablesFromVersion(companyId, group, tsql, databaseVersion);

                if (success)
                    success = this.m_manager.CreateGroupTablesFromVersion(companyId, group, tsql, backupVersion);

                if (group == DbGroup.System)
                    deleteSystemData = true;
            }

            if (success) {

                if (deleteSystemData) {

                    success = this.DeleteDataFromSystemTables(companyId, tsql);
                }
            }

            if (success)
                success =  tsql.CommitTransaction();
            else
                tsql.RollbackTransaction();

            return success;
        }

        private bool DeleteDataFromSystemTables(string companyId, BDIDB transaction) {

            List<long> ids = new List<long>();

            transaction.Query(string.Format("SELECT u.id FROM users u INNER JOIN privileges_companies p ON u.id = p.id WHERE u.companyId = '{0}'", EscapeSqlValue(companyId)), true);

            while (transaction.Read()) {

                ids.Add(transaction.GetLong("id"));
            }

            transaction.CloseReader();

            bool success = !transaction.HasErrors;

            for (int i = 0; success && i < ids.Count; i++) {

                long id = ids[i];

                success = transaction.TransactionalNonQuery(string.Format("DELETE FROM users WHERE id = {0}", id));
                
                if(success)
                    success = transaction.TransactionalNonQuery(string.Format("DELETE FROM privileges_companies WHERE id = {0}", id));

                if(success)
                    success = transaction.TransactionalNonQuery(string.Format("DELETE FROM privileges_terminals WHERE id = {0}", id));
            }

            transaction.TransactionDelete("EMPRESAS", "Codigo = '" + EscapeSqlValue(companyId) + "'");

            if (success)
                success = transaction.CommitTransaction();

            if (!success)
                transaction.RollbackTransaction();

            return success;
        }

		/// <summary>
		/// Este método comprueba si el fichero especificado tiene un cabecera válida.
		/// </summary>
		/// <param name="path">La ruta del fichero a comprobar.</param>
        /// <returns>True si la cabecera es válida. False en caso contrario.</returns>
		public bool IsOldFile(string path){

            bool success = false;

            try {

                CabInfo compressedFile = new CabInfo(path);

                if (!compressedFile.IsValid()) { 
                
                    StreamReader file = new StreamReader(path);

                    success = ValidateHeader(file);
                
                    file.Close();
                }
            }
            catch (Exception) {
                
                LaunchBackupProgressFatalError(DB.Texts.BackupTexts.InvalidBackupFileFormat);
            }

            return success;
		}

        /// <summary>
        /// Comprueba si el fichero a abrir es un fichero comprimido válido.
        /// </summary>
        /// <param name="path">La ruta del fichero a comprobar.</param>
        /// <returns>True si el fichero es válido, False en caso contraio.</returns>
        public bool IsBakFile(string path) {


            CabInfo compressedFile = new CabInfo(path);

            return compressedFile.IsValid();
        }

		/// <summary>
		/// Este método comprueba lee la cabecera y la última sección del fichero de backup 
        /// (comprimido) de la aplicación y carga los datos en la memoria.
		/// </summary>
        /// <param name="date">La fecha en la que se realizó el backup.</param>
        /// <param name="numberOfcompanies">Número de compañías del backup.</param>
        /// <param name="isComplete">Informa si se ha hecho una copia completa de la BBDD.</param>
		/// <returns>Lista de las compañías del backup.</returns>
        public Dictionary<string, List<DbGroup>> LoadInfoFromBackFile(string path, out string date, out string numberOfcompanies, out bool isComplete, out Dictionary<string, string> companyNameList, out double version){

            Dictionary<string, List<DbGroup>>  backupList = new Dictionary<string,List<DbGroup>>();

            CabInfo compressedFile = new CabInfo(path);

            string companyName = string.Empty;
            string companyCode = string.Empty;

            XmlDocument document = new XmlDocument();

            string pathToHeader = DIRECTORYTMP + HEADER;

            version = 1.0;
            date = string.Empty;
            numberOfcompanies = string.Empty;
            isComplete = false;
            companyNameList = new Dictionary<string, string>();

            // Desempaquetamos el fichero comprimido.
            compressedFile.Unpack(this.DIRECTORYTMP, this.BackupProgressEventInternal);

            try {

                document.Load(pathToHeader);

                foreach (XmlAttribute attribute in document.DocumentElement.Attributes) { 
                
                    switch (attribute.Name) { 

                        case "Version":
                            try {

                                version = this.StringToDouble(attribute.Value);
                            }
                            catch {
                                break;
                            }
                            break;
                        case "Date":
                            date = attribute.Value;
                            break;
                        case "nFiles":
                            numberOfcompanies = attribute.Value;
                            break;
                        case "Complete":
                            isComplete = bool.Parse(attribute.Value);
                            break;
                    }
                }

                // Variable auxiliar que almacena la lista de grupos de una compaía concreta.
                List<DbGroup> groupList;

                foreach (XmlNode node in document.DocumentElement.ChildNodes) { 
                
                    foreach (XmlNode node_ in node.ChildNodes) {

                        foreach (XmlAttribute attribute in node_.Attributes) { 
                        
                            switch (attribute.Name) {

                                case "Code":
                                    companyCode = attribute.Value;
                                    break;
                                case "Name":
                                    companyName = attribute.Value;
                                    break;
                            }
                        }

                        if (!backupList.TryGetValue(companyCode, out groupList)) {

                            groupList = new List<DbGroup>();

                            backupList.Add(companyCode, groupList);
                        }

                        foreach (XmlNode child in node_.ChildNodes) {
                         
                            groupList.Add((DbGroup)Enum.Parse(typeof(DbGroup), child.Name));
                        }

                        companyNameList.Add(companyCode, companyName);
                    }
                }
            }
            catch (XmlException ) {

                LaunchBackupProgressFatalError(DB.Texts.BackupTexts.InvalidBackupFileFormat);
            }

            return backupList;
        }

        private double StringToDouble(string value){

            if (value == string.Empty)
                return 0.00;

            string[] val = value.Split('.');
            
            if (val.Length != 2)
                return double.Parse(value);

            double d = Double.Parse(val[0]) + Math.Pow(10, -val[1].Length) * Convert.ToInt32(val[1]);

            return d;
        }

		/// <summary>
		/// Este método lee la cabecera del fichero de backup antiguo de la aplicación.
		/// </summary>
        /// <param name="date">La fecha en la que se realizó el backup.</param>
        /// <param name="version">The backup version number</param>
		public void LoadInfoFromOldFile(string path, out string date, out double version ){
			
            StreamReader file = new StreamReader(path);
            string line;
            string versionToSplit;

            file.BaseStream.Position = 0;
            line = file.ReadLine();                         //<Gestión de presencia backup file>
            line = file.ReadLine();                         //<Database version=3.2>
            versionToSplit = line.Substring(line.IndexOf('=') + 1).TrimEnd('>');
            version =  StringToDouble(versionToSplit);
            line = file.ReadLine();                         //<Backup date=>
            date = line.Substring(13);
			
            file.Close();
		}
		/// <summary>
		/// Este método comprueba lee la última sección del fichero de backup de la aplicación y carga los datos en la memoria
		/// para la tabla y compañía especificadas (no utiliza un fichero comprimido).
		/// </summary>
		/// <param name="file">El stream asociado al fichero de datos.</param>
		/// <param name="companyId">El código de la empresa de la que se quieren importar datos.</param>
		/// <returns>True si ha sido posible leer los datos del fichero. False en caso contrario.</returns>
		public bool RestoreTable (ref StreamReader file, string table, string companyId, BDIDB transaction) {
            return this.RestoreTable(ref file, table, null, companyId, transaction);
        }

        /// <summary>
		/// Este método comprueba lee la última sección del fichero de backup de la aplicación y carga los datos en la memoria
		/// para la tabla y compañía especificadas (no utiliza un fichero comprimido).
		/// </summary>
		/// <param name="file">El stream asociado al fichero de datos.</param>
		/// <param name="companyId">El código de la empresa de la que se quieren importar datos.</param>
		/// <returns>True si ha sido posible leer los datos del fichero. False en caso contrario.</returns>
		public bool RestoreTable(ref StreamReader file, string table, string[] validColumns, string companyId, BDIDB transaction) {

            string line = string.Empty;
            string[] lines;
            
            List<string> fields = new List<string>();
            List<string> values = new List<string>();

            int quantity;
            int i;
            string codigo = string.Empty;

            bool success = true;
            
            bool mssqlActive = false;

            string campoFotoFichajes = "Foto";
            // Imagen aparte
            Image image = null;

            table = table.ToUpper();

            if (table != "USERS" && table != "PRIVILEGES_COMPANIES" && table != "PRIVILEGES_TERMINALS" && table != "EMPRESAS"){

                table = table + companyId;

                success = transaction.TransactionDelete(table);
            }
            else{

                if (BDIDB.CurrentServer != ServerType.Oracle) {                
                    
                    if (table != "EMPRESAS")
                        table = table.ToLower();
                }
            }

            while (success && file.Peek() > 1) {
                
                mssqlActive = false;

                line = file.ReadLine();

                while (line[line.Length - 1] != splitter && file.Peek() > 1) {
                    
                    line = line + "\r\n" + file.ReadLine();
                }

                lines = line.Split(splitter);

                quantity = 0;
                fields.Clear();
                values.Clear();

                image = null;

                for (i = 0; i < lines.Length; i++){

                    string[] val = lines[i].Split(asignation);

                    if (val.Length == 2 && !string.IsNullOrEmpty(val[1])){

                        if (validColumns != null && validColumns.Contains(val[0].ToUpper())){

                            #region Port

                            switch (val[0].ToUpper()) {

                                case ("FOTO"):

                                    campoFotoFichajes = val[0];

                                    image = this.Base64ToImage(val[1]);
                                    continue;

                                case ("TIPOMENSAJE"):

                                    if (int.Parse(val[1]) == 13 || int.Parse(val[1]) == 14) {
                                    
                                        break;
                                    }
                                    else{
                                    
                                        mssqlActive = true;
                                        continue;
                                    }

                                case ("CODIGO"):
                                    if (table != "EMPRESAS") {
                                        codigo = val[1];
                                    }
                                    else {
                                        codigo = companyId;
                                        val[1] = companyId;
                                    }
                                    break;

                                case ("COMPANYID"):

                                    if (table == "users") { 
                                    
                                        val[1] = companyId;
                                    }

                                    break;
                            }

                            #endregion

                            fields.Add(val[0]);
                            values.Add(val[1].Replace("[line]", "\r\n"));
                            
                            quantity++;
                        }
                    }
                }

                if (!mssqlActive) {

                    if (quantity != 0)
                        success = transaction.TransactionSave(table, fields.ToArray(), values.ToArray());

                    if (success && image != null) {

                        // Tabla Fichajes_Fotos necesitamos el Idempleado, la fecha y hora original para insertar la imagen.
                        if (table.StartsWith("FICHAJES_FOTOS")) {
                            
                            string querySearchRow = string.Empty;

                            for (i = 0; i < fields.Count; i++) {

                                switch (fields[i]) {

                                    case "IdEmpleado":

                                        if (querySearchRow == string.Empty) {

                                            querySearchRow =  "WHERE IdEmpleado = '" + EscapeSqlValue(values[i]) + "'";
                                        }
                                        else
                                            querySearchRow += " AND IdEmpleado = '" + EscapeSqlValue(values[i]) + "'";

                                        break;
                                    case "FechaOriginal":

                                        if (querySearchRow == string.Empty) {

                                            querySearchRow =  "WHERE FechaOriginal = '" + EscapeSqlValue(values[i]) + "'";
                                        }
                                        else
                                            querySearchRow += " AND FechaOriginal = '" + EscapeSqlValue(values[i]) + "'";

                                        break;

                                    case "HoraOriginal":

                                        if (querySearchRow == string.Empty) {

                                            querySearchRow =  "WHERE HoraOriginal = '" + EscapeSqlValue(values[i]) + "'";
                                        }
                                        else
                                            querySearchRow += " AND HoraOriginal = '" + EscapeSqlValue(values[i]) + "'";

                                        break;
                                }
                            }

                            if (querySearchRow != string.Empty)
                                success = transaction.TransactionalPictureBoxToBD(image, table, campoFotoFichajes, querySearchRow);
                        }
                        else
                            success = transaction.TransactionalPictureBoxToBD(image, table, campoFotoFichajes, "WHERE Codigo = '" + EscapeSqlValue(codigo) + "'");
                    }
                }

                // Evitar error por duplicar información de fichajes.
                if (!success) { 
                
                    if (table.StartsWith("FICHAJES") && BDIDB.Err.Description.Contains("Duplicate"))
                        success = true;
                    else {
                        
                        if (validColumns.Length > fields.Count) {

                            success = true;
                        }
                    }
                }
            }
            
            if (success && table.StartsWith("FICHAJES_FOTOS"))
                success = transaction.TransactionalNonQuery("UPDATE " + table + " SET IdEmpleado = '' WHERE IdEmpleado is null");
								
			if (success)
                success = transaction.CommitTransaction();
            else
                transaction.RollbackTransaction();

            return success;
		}

        /// <summary>
        /// Este método lee un fichero de backup antiguo de la aplicación y copia los datos en la base de datos.
        /// </summary>
        /// <param name="path">Ruta del fichero de backup</param>
        /// <param name="companyId">El código de la empresa a restaurar.</param>
        public bool RestoreOldBackup(string path, string companyId){
            #region Initialize Variables

            StreamReader file = null;
            string lines;
            string date;

            bool success = Utils.Functions.OpenFile(path, out file);
            DbGroup auxGroup = DbGroup.None;
            BDIDB database = BDIDB.Create();

            #endregion

            string[] values;

            double backupVersion;

            this.LoadInfoFromOldFile(path, out date, out backupVersion);

            List<DbTable> tables = m_manager.GetAllTables();

            while (success && file.Peek() != -1) { 
			
                lines = file.ReadLine();

				values = lines.Split(':');
				
				if (values[0] == "Tabla") { 

					if (tables.Exists(x => x.GetOldTableName(backupVersion) == values[1])) { 

                        DbTable table = tables.Single(x => x.GetOldTableName(backupVersion) == values[1]);

						DbGroup group = tables.First(x => x.GetOldTableName(backupVersion) == values[1]).DatabaseGroup;

                        if (group != auxGroup && this.BackupProgress != null)
							auxGroup = group;

                        var columns = from column in table.Columns
                                      where column.DataType != DbType.Autonumeric && column.Version <= backupVersion && (!column.IsObsolete || column.ObsoletedInVersion > backupVersion)
                                      select column.Name;

                        if (columns.Count() == 0) { 

                            success = this.RestoreOldTable(ref file, table, companyId, backupVersion, database);
                        }
                        else {
                            
                            success = this.RestoreOldTable(ref file, table, columns.ToArray() ,companyId, backupVersion, database);
                        }
					}
				}
			}

            file.Close();
            file.Dispose();

            return success;
        }

        /// <summary>
        /// Este método lee la última sección del fichero de backup de versiones antiguas de la aplicación y carga los datos en la memoria
		/// para la tabla y compañía especificadas (no utiliza un fichero comprimido).
        /// </summary>
        /// <param name="file">El stream asociado al fichero.</param>
        /// <param name="table">La tabla que se desea restaurar.</param>
        /// <param name="companyId">El código de la empresa a restaurar.</param>
        /// <param name="version">La versión del fichero de backup.</param>
        /// <returns>True si la tabla ha sido correctamente restaurada al estado de la versión actual de la BBDD.</returns>
        public bool RestoreOldTable(ref StreamReader file, DbTable table, string companyId, double version, BDIDB transaction) {
            return this.RestoreOldTable(ref file, table, null, companyId,  version,  transaction);
        }

        /// <summary>
        /// Este método lee la última sección del fichero de backup de versiones antiguas de la aplicación y carga los datos en la memoria
        /// para la tabla y compañía especificadas (no utiliza un fichero comprimido).
        /// </summary>
        /// <param name="file">El stream asociado al fichero.</param>
        /// <param name="table">La tabla que se desea restaurar.</param>
        /// <param name="validColumns">Campos válidos para ser copiados.</param>
        /// <param name="companyId">El código de la empresa a restaurar.</param>
        /// <param name="version">La versión del fichero de backup.</param>
        /// <returns>True si la tabla ha sido correctamente restaurada al estado de la versión actual de la BBDD.</returns>
        public bool RestoreOldTable(ref StreamReader file, DbTable table, string[] validColumns, string companyId, double version, BDIDB transaction) {

            string line = string.Empty;
            string[] lines;

            List<string> fields = new List<string>();
            List<string> values = new List<string>();

            int quantity;
            int i;

            bool success;
            string codigo = string.Empty;

            string campoFotoFichajes = "Foto";
            Image image = null;
            bool ignoreSaveChanges = false;

            string sTableName = String.Format("{0}{1}",table.TableName,companyId);

            success = true;

            success = table.DropTable(companyId, transaction);                    

            if (success)
            {
                table.InsertDefaultsMethod = null;

                success = table.CreateFromVersionTable(companyId, version, true, transaction);
            }

            while (success && file.Peek() > 1){

                ignoreSaveChanges = false;
                
                line = file.ReadLine();

                while (line[line.Length - 1] != splitter && file.Peek() > 1) {
                    
                    line = line + "\r\n" + file.ReadLine();
                }

                lines = line.Split(splitter);

                quantity = 0;

                fields.Clear();
                values.Clear();

                image = null;

                for (i = 0; !ignoreSaveChanges && i < lines.Length; i++){

                    string[] value = lines[i].Split(asignation);

                    if (value.Length == 2 && !string.IsNullOrEmpty(value[1])) {

                        if (validColumns == null || validColumns.Contains(value[0])) {

                            if (value[0].ToUpperInvariant() == "FOTO") {

                                campoFotoFichajes = value[0];

                                image = this.Base64ToImage(value[1]);
                            }
                            else {

                                if (value[0].ToUpper() == "TIPOMENSAJE") {

                                    if (int.Parse(value[1]) != 13 && int.Parse(value[1]) != 14) {

                                        ignoreSaveChanges = true;
                                        continue;
                                    }
                                }

                                if (value[0].ToUpperInvariant() == "CODIGO") {

                                    codigo = value[1];
                                }

                                if (image != null || value[0].ToUpper() != "FOTO") {

                                    fields.Add(value[0]);
                                    values.Add(value[1].Replace("[line]", "\r\n"));

                                    quantity++;
                                }
                            }
                        }
                    }
                }

                if (quantity != 0)
                    success = transaction.TransactionSave(sTableName, fields.ToArray(), values.ToArray());

                if (success && image != null)
                    success = transaction.TransactionalPictureBoxToBD(image, sTableName, campoFotoFichajes, "WHERE Codigo = '" + EscapeSqlValue(codigo) + "'");
            }

            if (success)
                success = transaction.CommitTransaction();
            
            if (!success) {

                if(image != null)
                    transaction.RollbackTransaction();
            }

            return success;
        }

		/// <summary>
		/// Convierte una cadena en base 64 en la imagen codificada.
		/// </summary>
		/// <param name="base64String">La cadena de carácteres que contiene la imagen codificada</param>
		/// <returns>Imagen decodificada</returns>
		public Image Base64ToImage(string base64String)
		{
			Image image;
			try 
			{
			byte[] imageBytes = Convert.FromBase64String(base64String );
			MemoryStream outputStream = new MemoryStream(imageBytes,0,imageBytes.Length);
			outputStream.Write(imageBytes, 0, imageBytes.Length);
			image = Image.FromStream(outputStream,true);
			}
			catch
			{
				image = null;
			}
			return image;
		}

		#endregion

		#region Backup Progress Methods

		/// <summary>
		/// Este método envía el mensaje para que el formulario correspondiente en cada caso muestre un 
		/// mensaje en el momento de hacer el backup.
		/// </summary>
		/// <param name="message">El mensaje a mostrar.</param>
		private void LaunchBackupProgressFatalError(string message) {
            
            if (BackupProgressFatalError != null)
                BackupProgressFatalError(this, new BackupFailedEventArgs(message));
        }

		#endregion
	}
}
