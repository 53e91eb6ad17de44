/*
 * Reads fingerprint templates from template.dat, a file of fixed 608-byte records, and passes each
 * one to abstract hooks that subclasses implement along with the employee import. GetTemplates
 * parses each record's STemplate header and turns the template bytes that follow into a string
 * with the engine in m_biokey. It then stores the string by PIN and finger. A subclass must assign
 * m_biokey before GetTemplates runs.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using BD;
using Utils;
using ZKFPEngXControl;
using Utility.Idioma;
using Utility.Classes.EmployeesUSB;
namespace Utility.Clases.EmployeesUSB
{
    /// <summary>
    /// Pack = 1 keeps the header at 6 bytes (2 + 2 + 1 + 1) with no padding, matching the start of
    /// each record.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class STemplate
    {
        public UInt16 Size;
        public UInt16 PIN;
        public byte FingerID;
        public byte Valid;
    }
    public abstract class ImportEmployeesUSBBase
    {
        /// <summary>
        /// Cadena que indica acciòn Ignorar
        /// </summary>
        protected const string Ignore = "Ignore";
        protected string m_companyId;
        protected ZKFPEngXControl.ZKFPEngXClass m_biokey;
        protected string m_biokeyVersion;

        /// <summary>
        /// Obtine los empleados del archivo cuya ruta se envía como parámetro
        /// </summary>
        /// <param name="path">Ruta donde están los archivos de los empleados</param>
        public abstract bool GetEmployees(string path, string deviceId);
        /// <summary>
        /// Gets the PIN read from the file as the employee id; returning false stops GetTemplates
        /// at that record.
        /// </summary>
        protected abstract bool InsertFingerprintInDB(int employeeId, int fingerId, string template);		
        protected abstract bool InsertEmployeeIntoDb(int usesUserTimeSlots, object user, string deviceId);
        protected abstract bool WriteAccessSettingsToDatabase(string employeeId, string deviceId, int timeZone1, int timeZone2, int timeZone3, int groupId, AccessType accessType);
        protected abstract bool InsertUserInfo(string code, string name, string password, string privileges, string card);

        #region Importar Templates
        /// <summary>
        /// Lee la definición de los empleados obtenidos en el Importar Empleados y obtine los templates y/o las huellas para luego insertarlos en la base de datos.
        /// </summary>
        /// <param name="path">Ruta donde está el archivo de templates</param>
        /// <returns>Retorna verdadero si los templates de todos los empleados fueron importados exitósamente.</returns>
        public virtual bool GetTemplates(string path)
        {
            byte[] buffer;
            StreamReader m_importStream;

            bool exito = Utils.Functions.OpenFile(path + @"\template.dat", out m_importStream);
            if (exito == true)
            {
                STemplate template = new STemplate();
                int cont = 0;
                // Only the first 6 bytes are filled per record; RawDeserialize ignores the rest.
                buffer = new byte[28];

                BinaryReader binReader = new BinaryReader(m_importStream.BaseStream);
                // An empty file, or one whose length is not a whole number of 608-byte records, is
                // rejected: the error text is set and the loop below exits on its first pass.
                if ((binReader.BaseStream.Length == 0) || !(binReader.BaseStream.Length % 608 == 0))
                {
                    BD.IDB.Err.Description = Miscelanea.InvalidFormatFile;
                    exito = false;
                }
                while (binReader.BaseStream.Length > binReader.BaseStream.Position)
                {
                    if (exito)
                    {
                        string template_b = string.Empty;

                        binReader.Read(buffer, 0, System.Runtime.InteropServices.Marshal.SizeOf(typeof(STemplate)));
                        template = (STemplate)RawDeserialize(buffer, typeof(STemplate));

                        byte[] template_i = new byte[(int)template.Size];
                        // Size comes from the header, so only the used part of the template area
                        // is read.
                        binReader.Read(template_i, 0, (int)template.Size);
                        m_biokey.EncodeTemplate(template_i, ref template_b);
                        cont++;
                        exito = InsertFingerprintInDB(template.PIN, template.FingerID, template_b);
                        // Jumps to the next record boundary whatever Size was, skipping padding;
                        // after the second record the position is 1216.
                        binReader.BaseStream.Position = 608 * cont;
                    }
                    else break;
                }
                binReader.Close();
                m_importStream.Close();
                binReader = null;
                m_importStream.Dispose();
                m_importStream = null;
            }
            return exito;
        }		
        #endregion

        #region Métodos Auxiliares
        /// <summary>
        /// Recursive integer power, so Power(2, 3) = 2 * 2 * 2 * 1 = 8; y must not be negative,
        /// since only zero ends the recursion.
        /// </summary>
        protected int Power(int x, int y)
        {
            if (y == 0)
                return 1;
            return x * Power(x, y - 1);
        }

        protected object RawDeserialize(byte[] rawdatas, Type anytype)
        {
            int rawsize = Marshal.SizeOf(anytype);
            // A shorter array gives null rather than a partial object; a longer one is accepted
            // and only its leading bytes are used.
            if (rawsize > rawdatas.Length)
                return null;
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            Marshal.Copy(rawdatas, 0, buffer, rawsize);
            object retobj = Marshal.PtrToStructure(buffer, anytype);
            Marshal.FreeHGlobal(buffer);
            return retobj;
        }

        #endregion

        public string BiokeyVersion
        {
            get { return m_biokeyVersion; }
        }
    }
}
