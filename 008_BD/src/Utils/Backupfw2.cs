/*
 * Copies database tables to a text stream and loads them back, one row per line. WriteData writes
 * a "Tabla:" line, then each row's non-empty fields as name, char 2, value, char 1, then a closing
 * line holding char 1. RestoreTable clears the table, saves each row read up to that closing line,
 * puts base64 photos back separately, then commits or rolls back. Failures are reported through
 * IDB.Err codes and a false return.
 */
namespace Utils
{
    using System;
    using System.Data;
    using System.Collections.Generic;

    using System.Windows.Forms;
    using System.IO;
    using System.Text;
    using System.Drawing;
	using System.Drawing.Imaging;

    using BD;

	public class Backupfw2
    {
        #region Campos

        /// <summary>
        /// splitter (char 1) ends each name/value pair and, alone on a line, ends a table;
        /// asignation (char 2) sits between a field name and its value.
        /// </summary>
        char splitter = (char)1;
        char asignation = (char)2;
        /// <summary>
        /// Appended to most table names; with the parameterless constructor it stays null, and
        /// concatenating null leaves the table name unchanged.
        /// </summary>
        private string companyId;

        #endregion

        public Backupfw2() { }

        public Backupfw2(String Id) 
        {
            companyId = Id;
        }

		private string ReadData(IDB dr, string field)
		{
			// Picks a text form by the value's runtime type: booleans become 0 or 1, doubles get a
			// dot as decimal separator (3,5 becomes 3.5), byte arrays are read as an image and
			// stored as base64 JPEG, anything else uses ToString.
			switch (dr.GetData(field).GetType().ToString())
			{
				case "System.String":
					return dr.GetString(field);
				case "System.Boolean":
					if (dr.GetBool(field) == false)
						return "0";
					return "1";
				case "System.Double":
					return dr.GetData(field).ToString().Replace(',', '.');
				case "System.Byte":
					return dr.GetInt(field).ToString();
				case "System.Byte[]":
					return ImageToBase64(dr.GetFoto(field), ImageFormat.Jpeg);
			}
			return dr.GetData(field).ToString();
		}

        public bool WriteData(StreamWriter file, string table)
        {
            int j = 0;
            string field = string.Empty;
			string data = null;
            file.WriteLine("Tabla:{0}", table);

            IDB dr;
			// Only these two tables are read without the suffix; any other name gets companyId
			// appended, so items with id 3 reads items3.
			if (table == "users" || table == "privileges_companies")
				dr = IDB.Create(string.Format("SELECT * FROM {0}", table));
            else
                dr = IDB.Create(string.Format("SELECT * FROM {0}", table + companyId));

            while (dr.Read())
            {
				data = null;
				bool writed = false;
                for (j = 0; j < dr.FieldCount; j++)
                {
                    field = dr.GetFieldName(j);
					data = this.ReadData(dr, field);
					// Null or empty values are not written, and a row with none writes no line
					// break at all; RestoreTable likewise skips fields without a value.
					if (!string.IsNullOrEmpty(data))
					{
						file.Write(field);
						file.Write(asignation);
						file.Write(data);
						file.Write(splitter);
						writed = true;
					}
                }
				if (writed)
				file.WriteLine();

            }
            file.WriteLine(splitter);
            dr.CloseReader();
			try
			{
				file.Flush();
                // An IOException from Flush sets error code 5; otherwise the result is true unless
                // the reader reported errors.
                return !dr.HasErrors;
			}
			catch (IOException ioe)
			{
				IDB.Err.Code = "5";
                IDB.Err.Description = ioe.Message;
                return false;
			}
        }

        public bool WriteData(StreamWriter file, String table, String[] ignoredFields)
        {
           
            file.WriteLine("Tabla:{0}", table);
            // Unlike the two-argument overload, every table name here gets companyId appended.
            IDB dr = IDB.Create(string.Format("SELECT * FROM {0}", table + companyId));
            while (dr.Read())
            {
				string data = null;
				bool writed = false;
                for (int j = 0; j < dr.FieldCount; j++)
                {
                    string field = dr.GetFieldName(j);
					if (this.isIgnored(ignoredFields, field))
						continue;
					data = this.ReadData(dr, field);
					if (!string.IsNullOrEmpty(data))
					{
						file.Write(field);
						file.Write(asignation);
						file.Write(data);
						file.Write(splitter);
						writed = true;
					}

				}
				if (writed)
					file.WriteLine();

			}
			file.WriteLine(splitter);
			dr.CloseReader();
			try
			{
				file.Flush();
				return !dr.HasErrors;
			}
			catch (IOException e)
			{
				IDB.Err.Code = "5";
				IDB.Err.Description = e.Message;
				return false;
			}
		}

		private bool isIgnored(String[] ignoredFields, String field)
		{
			for (int i = 0; i < ignoredFields.Length; ++i)
			{
				if (ignoredFields[i] == field)
					return true;
			}
			return false;
		}

        private bool OpenFile(string path, out StreamReader stream)
        {
            try
            {
                // On failure stream is null and IDB.Err gets code 7 for denied access or 2 for any
                // other error.
                stream = new StreamReader(path, Encoding.UTF8);
				return true;
            }
			catch (UnauthorizedAccessException e)
			{
				stream = null;
				IDB.Err.Code = "7";
				IDB.Err.Description = e.Message;
			}
			catch (Exception e)
            {
                stream = null;
				IDB.Err.Code = "2";
                IDB.Err.Description = e.Message;
            }
			return false;

        }

		public string ImageToBase64(Image image, ImageFormat format)
		{
			// A null image gives an empty string, which WriteData treats as no data and leaves out
			// of the row.
			if (image == null)
				return String.Empty;
			using (MemoryStream ms = new MemoryStream())
			{
				image.Save(ms, format);
				byte[] imageBytes = ms.ToArray();

				string base64String = Convert.ToBase64String(imageBytes);
				return base64String;
			}
		
		}
        /// <summary>
        /// Restore a table.
        /// </summary>
        public bool RestoreTable(ref StreamReader file, string table) 
        {
            // Null means no column is skipped; the other overload checks for null before comparing
            // names.
            return this.RestoreTable(ref file, table, null);
        }



        public bool RestoreTable(ref StreamReader file, string table, string[] ignoredColumns)
        {
            string lineRead = string.Empty;

            if (table != "users" && table != "privileges_companies")
                table += companyId;

            string[] data;
            List<string> columns = new List<string>();
            List<string> parameters = new List<string>();

            int i, j;
            bool ignore;
			
            bool exito = true;

            IDB dr = IDB.Create();
            String fileName = String.Empty;
            String columnPhotoName = "Foto";
            Image photo = null;

            // All rows in the table are deleted first through dr; if that fails no line is read
            // and the rollback below runs.
            exito = dr.TransactionDelete(table);
            // Peek gives -1 at end of stream, else the next character code, so reading stops at
            // the end or at the char 1 line that closes a table.
            while (exito && file.Peek() > 1)
            {
                lineRead = file.ReadLine();
                // A row line always ends with splitter, so one that doesn't means a value held a
                // line break; following lines are joined until one ends with splitter.
                while ((lineRead[lineRead.Length - 1] != splitter) && (file.Peek() > 1))
                    lineRead += Environment.NewLine + file.ReadLine();

                //separar las columnas y asignar los valores
                data = lineRead.Split(new char[] { splitter });

                j = 0;
                columns.Clear();
                parameters.Clear();
                photo = null;

				// Si el campo no tiene asignación o no tiene ningún dato, el campo se ignora
                for (i = 0; i < data.Length; i++)
                {
                    // Codigo(2)7(1)Precio(2)3.5(1) splits into three pieces; the empty last piece
                    // has no char 2, gives one element and is skipped.
                    string[] column = data[i].Split(new char[] { asignation });

                    ignore = false;

                    if (column.Length == 2 && !String.IsNullOrEmpty(column[1]))
                    {
                        for (int x = 0; ignoredColumns != null && x < ignoredColumns.Length; ++x)
                        {
                            if (ignoredColumns[x] == column[0])
                                ignore = true;
                        }
                        if (!ignore)
                        {
                            // The photo is put back after the row is saved, on the row's Codigo.
                            if (column[0] == "Codigo")
                                fileName = column[1];
                            if (column[0] == columnPhotoName)
                            {
                                photo = Base64ToImage(column[1]);
                                continue;
                            }

                            columns.Add(column[0]);
                            parameters.Add(column[1].Replace("[line]", Environment.NewLine));

                            j++;
                        }


                    }

                };
                if (j != 0)
                    exito = dr.TransactionSave(table, columns.ToArray(), parameters.ToArray());

                ///Pongo la foto si la hay
                if (exito && photo != null)
                    exito = dr.TransactionalPictureBoxToBD(photo, table, columnPhotoName, "WHERE Codigo = '" + fileName + "'");
            }

            // Commit only if the delete, every save and every picture succeeded; a failed commit
            // also leads to rollback.
            if (exito)
            {
                exito = dr.CommitTransaction();
            }
            if (!exito)
            {
                dr.RollbackTransaction();
            }

            return exito;

        }
		/// <summary>
		/// Returns null when the text isn't valid base64 or the bytes aren't an image, and
		/// RestoreTable then puts no photo back for that row.
		/// </summary>
		public Image Base64ToImage(string base64String)
		{
			Image image;
			try
			{
				byte[] imageBytes = Convert.FromBase64String(base64String);
				MemoryStream ms = new MemoryStream(imageBytes, 0, imageBytes.Length);

				ms.Write(imageBytes, 0, imageBytes.Length);
				image = System.Drawing.Image.FromStream(ms, true);
			}
			catch
			{
				image = null;
			}

			return image;
		}
    }
}
