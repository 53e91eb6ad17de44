/*
 * Collects report rows in memory in a DataSet named "Datos" and saves them as XML, without schema,
 * to Listado.xml under the application path. Start must run before Write, Flush, Close or HasRows,
 * because they use the DataSet without a null check. The first Write creates the single LISTADOS
 * table.
 */
using System.Collections.Generic;
using System.Data;

namespace Utils
{
    public class ReportDataSet
    {
        private DataSet ds;

        public ReportDataSet()
        { 
        }

        ~ReportDataSet()
        {
            if (ds != null)
            {
                ds.Dispose();
                ds = null;
            }
        }

        /// <summary>
        /// Disposes any earlier DataSet, which drops its rows, and starts an empty one with no
        /// tables.
        /// </summary>
        public void Start()
        {
            if (ds != null)
            {
                ds.Dispose();
            }
            ds = new DataSet("Datos");
        }
        /// <summary>
        /// Columns are Clave, an Int32 Id and Codigo, then 101 columns named "0" through "100",
        /// because the loop includes 100.
        /// </summary>
        private void CreateTable()
        {
            DataTable tb = new DataTable("LISTADOS");
            tb.Columns.Add("Clave");
            tb.Columns.Add("Id", System.Type.GetType("System.Int32"));
            tb.Columns.Add("Codigo");
            for (int i = 0; i <= 100; i++)
            {
                tb.Columns.Add(i.ToString());
            }
            ds.Tables.Add(tb);
        }

        /// <summary>
        /// Each fields[i] must name a LISTADOS column and receives values[i], so values needs at
        /// least as many entries as fields. Always returns true.
        /// </summary>
        public bool Write(string[] fields, string[] values)
        {
            if (ds.Tables.Count == 0)
            {
                CreateTable();
            }
            DataRow row = ds.Tables["LISTADOS"].NewRow();
            for (int i = 0; i < fields.Length; i++)
            {
                row[fields[i]] = values[i];
            }
            ds.Tables["LISTADOS"].Rows.Add(row);
            return true;
        }

        public bool Write(List<string> fields, List<string> values)
        {
            if (ds.Tables.Count == 0)
            {
                CreateTable();
            }
            DataRow row = ds.Tables["LISTADOS"].NewRow();
            for (int i = 0; i < fields.Count; i++)
            {
                row[fields[i]] = values[i];
            }
            ds.Tables["LISTADOS"].Rows.Add(row);
            return true;
        }

        /// <summary>
        /// After Close, ds is null, so Start must run again before any other call.
        /// </summary>
        public void Close()
        {
            ds.Dispose();
            ds = null;
        }

        public void Flush()
        {
            ds.WriteXml(IniFiles.AppPath + "Listado.xml", XmlWriteMode.IgnoreSchema);
        }
        
        public bool HasRows
        {
            get
            {
                return ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0;
            }
        }
        public DataSet DataSet
        {
            get
            {
                return ds;
            }
        }
    }
}
