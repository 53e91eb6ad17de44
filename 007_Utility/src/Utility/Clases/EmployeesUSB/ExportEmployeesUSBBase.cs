using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Utility.Classes.EmployeesUSB;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using xControlZKLauncher.Schema;

namespace Utility.Clases.EmployeesUSB
{
    /// <summary>
    /// Implementa la exportación de los empleados colouredTFT
    /// </summary>
    public abstract class ExportEmployeesUSBBase
    {
        /// <summary>
        /// Shared list for one export run; the position of an employee in it gives the PIN written
        /// to every file, so user and template records match only while the list is unchanged.
        /// </summary>
        protected List<EmployeeUSBInfo> m_employees;
        protected string m_companyId;
        protected ZKFPEngXControl.ZKFPEngXClass m_biokey;

        /// <summary>
        /// Byte que se usa para indicar que el empleado usa horarios
        /// </summary>
        protected byte UsesUserTimeSlots = 0x80 | 0x01;
        protected BinaryWriter m_exportStream;

        /// <summary>
        /// Escribe los empleados enviados como parámetro en los archivos de la ruta indicada.
        /// </summary>
        /// <param name="path">Ruta de exportación</param>
        public bool ExportEmployees(string path, string deviceId, ExportationType exportation, List<EmployeeUSBInfo> employees)
        {
            bool exito = true;
            // Fallback engine version when no employee has a fingerprint; only the first
            // fingerprint found decides the template format for the whole export.
            int biokey = 9;
            m_employees = employees;
            //Determino el biokey a partir del firstInscription
            foreach (EmployeeUSBInfo emp in employees)
            {
                foreach (EmployeeFingerprint ef in emp.Fingerprints)
                {
                    biokey = ef.Biokey;
                    break;
                }

                // Stops at the first employee with fingerprints; employees with none leave the
                // default untouched.
                if (emp.Fingerprints.Count > 0)
                    break;
            }

            switch (exportation)
            {
                case ExportationType.FingerprintTemplatesOnly:
                    exito = ExportTemplates(path, biokey);
                    break;
                case ExportationType.UserInfoOnly:
                    exito = ExportUserInfo(deviceId, path);
                    break;
                case ExportationType.UserInfoAndFingerprintTemplates:
                    // Templates are written only if the user file succeeded, so a failed user
                    // export leaves no template file from this run.
                    exito = ExportUserInfo(deviceId, path);
                    if (exito)
                        exito = ExportTemplates(path, biokey);
                    break;
            }

            return exito;
        }

        protected bool ExportUserInfo(string deviceId, string path)
        {
            bool exito = true;
            // The file is written anew, so running the export twice on the same folder does not
            // add records after the old ones.
            exito = OpenBinaryFile(path + @"\user.dat", out m_exportStream, false);
            if (!exito)
                return false;
            for (int i = 0; exito && i < m_employees.Count; i++)
            {
                exito = WriteEmployeeToFile(deviceId, m_employees[i]);
            }
            m_exportStream.Flush();
            m_exportStream.Close();
            return exito;
        }

        private bool ExportTemplates(string path, int biokey)
        {
            bool exito = true;
            for (int i = 0; exito && i < m_employees.Count; i++)
            {
                exito = ExportEmployeeTemplates(path, biokey, m_employees[i]);
            }
            return exito;
        }

        /// <summary>
        /// Este metodo realiza las acciones necesarias para seleccionar el tipo de template que se exportará
        /// de acuerdo al biokey del empleado.
        /// </summary>
        /// <param name="path">Ruta de exportación de los templates</param>
        /// <param name="biokey">biokey del empleado</param>
        /// <param name="employee">Empleado</param>
        private bool ExportEmployeeTemplates(string path, int biokey, EmployeeUSBInfo employee)
        {
            bool exito;
            if (biokey == 9)
                exito = ExportBiokey9Template(path, biokey, employee);
            else
                exito = ExportBiokey10Template(path, biokey, employee);

            return exito;
        }

        #region Exportar templates
        /// <summary>
        /// Exporta los templates de un empleado Biokey9 y los almacena en el fichero de la ruta enviada como parametro.
        /// </summary>
        /// <param name="path">Ruta donde se guardará el fichero con los templates.</param>
        /// <param name="biokey">Biokey versión del empleado</param>
        /// <param name="employee">Empleado del cual se desea exportar los templates.</param>
        public bool ExportBiokey9Template(string path, int biokey, EmployeeUSBInfo employee)
        {
            BD.IDB.Create();
            bool ret;
            bool exito = true;
            ret = OpenBinaryFile(path + @"\template.dat", out m_exportStream, m_employees.IndexOf(employee) > 0);
            if (!ret)
                return false;
            TTemplate template;
            object template_b; //templates decodificados

            //Itero por los fingerprints 
            foreach (EmployeeFingerprint fingerprint in employee.Fingerprints)
            {
                template = new TTemplate();
                template_b = null;

                // PIN is the one-based list position, not the employee code; for example, the
                // third employee gets PIN 3. IndexOf scans the list, so cost grows with the square
                // of its size.
                template.PIN = (UInt16)(m_employees.IndexOf(employee) + 1);

                //Pasa de string a un tipo de dato unit8[]
                m_biokey.DecodeTemplate(fingerprint.Template, ref template_b);

                //Actualiza tamaño del template
                template.Size = (UInt16)((Byte[])template_b).Length;

                //Copia el template en la otra estructura
                Array.Copy((Byte[])template_b, template.Template, template.Size <= 602 ? template.Size : 602);

                //A pesar de que el template no se valide, el iClock requiere que la variable valid tenga este valor
                template.Valid = 1;

                //Index del finger
                template.FingerID = (byte)fingerprint.FingerId;

                //Serializo estructura y la escribo en el fichero
                m_exportStream.Write(RawSerialize(template, typeof(TTemplate)));
            }
            if (exito)
                m_exportStream.Flush();

            m_exportStream.Close();

            // Only the result of opening the file is returned; failures while writing records are
            // not reflected.
            return ret;
        }

        /// <summary>
        /// Exporta los templates de un empleado Biokey10 y los almacena en los ficheros de la ruta enviada como parametro.
        /// </summary>
        /// <param name="path">Ruta donde se guardará el fichero con los templates.</param>
        /// <param name="biokey">Biokey versión del empleado</param>
        /// <param name="employee">Empleado del cual se desea exportar los templates.</param>
        public bool ExportBiokey10Template(string path, int biokey, EmployeeUSBInfo employee)
        {
            bool exito = ExportBiokey10File1(path, employee);
            if (exito)
                exito = ExportBiokey10File2(path, employee);

            return exito;
        }

        private bool ExportBiokey10File1(string path, EmployeeUSBInfo employee)
        {
            bool exito, exito2;
            // Six bytes of header (Size, PIN, FingerID, Valid) are counted in Size, so a 500-byte
            // template gives Size 506.
            ushort sizeAdd = 6;
            IClockFingerprintTemplate template;
            object template_b; //templates decodificados
            EmployeeFingerprint fingerprint;

            BD.IDB.Create();
            exito2 = true;
            exito = OpenBinaryFile(path + @"\template.fp10", out m_exportStream, m_employees.IndexOf(employee) > 0);
            if (!exito)
                return false;
            // Switches the engine to version 10 before decoding; ExportBiokey10File2 relies on
            // this having run first.
            m_biokey.FPEngineVersion = "10";

            // Only the employee's first fingerprint goes into this file; all of them go into
            // template.fp10.1.
            if (employee.Fingerprints.Count > 0)
            {
                template = new IClockFingerprintTemplate();
                template_b = null;

                fingerprint = employee.Fingerprints[0];

                template.PIN = (UInt16)(m_employees.IndexOf(employee) + 1);

                //Pasa de string a un tipo de dato unit8[]
                m_biokey.DecodeTemplate(fingerprint.Template, ref template_b);

                //Actualiza tamaño del template
                template.Size = (UInt16)((Byte[])template_b).Length;
                // The sum is kept in 16 bits, so templates longer than 65529 bytes wrap around.
                template.Size += sizeAdd;

                //Copia el template en la otra estructura
                template.Template = new byte[((Byte[])template_b).Length];
                Array.Copy((Byte[])template_b, template.Template, ((Byte[])template_b).Length);

                //A pesar de que el template no se valide, el iClock requiere que la variable valid tenga este valor
                template.Valid = 0x01;

                //Este valor manda a la terminal a interpretar los templates exportados de la manera correcta
                template.FingerID = 15;

                //Serializo estructura y la escribo en el fichero
                m_exportStream.Write(RawSerialize(template, typeof(Utility.Classes.EmployeesUSB.IClockFingerprintTemplate)));
            }

            if (exito2)
                m_exportStream.Flush();

            m_exportStream.Close();

            return exito;
        }

        private bool ExportBiokey10File2(string path, EmployeeUSBInfo employee)
        {
            bool exito, exito2;
            IClockFingerprintTemplate template;
            object template_b; //templates decodificados
            ushort sizeAdd = 6;

            BD.IDB.Create();
            exito2 = true;
            exito = OpenBinaryFile(path + @"\template.fp10.1", out m_exportStream, m_employees.IndexOf(employee) > 0);
            if (!exito)
                return false;

            //Itero por los fingerprints 
            foreach (EmployeeFingerprint fingerprint in employee.Fingerprints)
            {
                template = new IClockFingerprintTemplate();
                template_b = null;
                template.PIN = (UInt16)(m_employees.IndexOf(employee) + 1);

                //Pasa de string a un tipo de dato unit8[]
                m_biokey.DecodeTemplate(fingerprint.Template, ref template_b);

                //Actualiza tamaño del template
                template.Size = (UInt16)((Byte[])template_b).Length;
                template.Size += sizeAdd;

                //Copia el template en la otra estructura
                template.Template = new byte[((Byte[])template_b).Length];
                Array.Copy((Byte[])template_b, template.Template, ((Byte[])template_b).Length);

                //A pesar de que el template no se valide, el iClock requiere que la variable valid tenga este valor
                template.Valid = 0x01;

                //Index del finger
                template.FingerID = (byte)fingerprint.FingerId;

                //Serializo estructura y la escribo en el fichero
                m_exportStream.Write(RawSerialize(template, typeof(TTemplate)));
            }
            if (exito2)
                m_exportStream.Flush();

            m_exportStream.Close();

            return exito;
        }

        #endregion

        /// <summary>
        /// Writes one user record to m_exportStream, which ExportUserInfo opens before each call.
        /// </summary>
        protected abstract bool WriteEmployeeToFile(string deviceId, EmployeeUSBInfo employee);

        #region Auxiliar Methods
        protected static byte[] RawSerialize(object item, Type anyType)
        {
            int rawsizeofitem;
            byte[] result;
            IntPtr buffer;
            if (item is Utility.Classes.EmployeesUSB.IClockFingerprintTemplate)
            {
                // Variable-length records: the six header bytes are marshalled, then Size minus 6
                // template bytes are appended, so Size must already include the header.
                rawsizeofitem = ((Utility.Classes.EmployeesUSB.IClockFingerprintTemplate)item).Size;
                buffer = Marshal.AllocHGlobal(rawsizeofitem);
                Marshal.StructureToPtr(item, buffer, true);
                result = new byte[rawsizeofitem];

                Marshal.Copy(buffer, result, 0, 6);
                Array.Copy(((Utility.Classes.EmployeesUSB.IClockFingerprintTemplate)item).Template, 0, result, 6, rawsizeofitem - 6);
                Marshal.FreeHGlobal(buffer);
            }
            else
            {
                // Fixed-size structures are copied whole, using their marshalled size.
                rawsizeofitem = Marshal.SizeOf(anyType);
                buffer = Marshal.AllocHGlobal(rawsizeofitem);

                Marshal.StructureToPtr(item, buffer, true);
                result = new byte[rawsizeofitem];
                Marshal.Copy(buffer, result, 0, rawsizeofitem);

                Marshal.FreeHGlobal(buffer);
            }
            
            return result;
        }

        protected byte[] ConvertIntToBytes(UInt32 i, int length)
        {
            byte[] l;
            byte[] retByteArray = new byte[length];
            l = System.BitConverter.GetBytes(i);
            // Little-endian bytes of the value padded with zeros; length must be at least 4 or
            // Array.Copy throws.
            Array.Copy(l, retByteArray, l.Length);
            return retByteArray;
        }

        protected UInt16 ParseTimeZones(int timeSlotId1, int timeSlotId2, int timeSlotId3)
        {
            // Packs three time-zone ids into 6-bit fields; for example 1, 2, 3 gives 1 + 128 +
            // 12288 = 12417. Ids of 64 or more spill into the next field.
            return (UInt16)(timeSlotId1 + (timeSlotId2 * 64) + (timeSlotId3 * 4096));
        }
        protected byte[] ConvertStringToBytes(string s, Int32 length)
        {
            byte[] l;
            byte[] retByteArray = new byte[length];
            l = System.Text.Encoding.ASCII.GetBytes(s);
            // ASCII with zero padding; a string longer than length throws, and non-ASCII
            // characters become '?'.
            Array.Copy(l, retByteArray, l.Length);
            return retByteArray;
        }

        /// <summary>
        /// Convierte el tipo de privilegio a privilegio entendido por el iClock
        /// </summary>
        /// <param name="privilege">Privilegio del empleado</param>
        /// <returns>Privilegio en el formato del iClock</returns>
        protected virtual byte ParsePrivilegeValue(int privilege)
        {
            // The shift applies before the mask: 2^privilege - 1, shifted left one bit, kept in
            // bits 1 to 3. For example privilege 2 gives 3 << 1 = 6, and privilege 0 gives 0.
            return (byte)((0x0E) & ((int)(Math.Pow(2, privilege) - 1)) << 1);
        }

        /// <summary>
        /// Abre un fichero en la ruta enviada como parametro y lo devuelve en formato binario (escritura).
        /// </summary>
        /// <param name="path">Ruta donde se encuentra el archivo binario.</param>
        /// <param name="exportStream">Stream del archivo.</param>
        /// <param name="append">True to add after the records of this run's earlier employees.</param>
        /// <returns>Devuelve true si el fichero se abrió exitosamente.</returns>
        protected bool OpenBinaryFile(string path, out BinaryWriter exportStream, bool append)
        {
            try
            {
                // Append and Create both create the file if it is missing; on failure the message
                // is stored in the shared error description.
                FileStream fsIn = new FileStream(path, append ? FileMode.Append : FileMode.Create);
                exportStream = new BinaryWriter(fsIn);
                return true;
            }
            catch (Exception res)
            {
                exportStream = null;
                BD.IDB.Err.Description = res.Message;
            }
            return false;
        }

        #endregion
    }
}
