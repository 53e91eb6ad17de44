using System;
using System.Data;


namespace Utils
{
  /// <summary>
  /// For saving data records to a XML file in a 'flat' format i.e. No tree, just row and columns.
  /// Should be openable in Excel IF the path is right...
  /// </summary>
  public class ReportDataSet
  {
    private DataSet ds;
    /// <summary>
    /// Creates a report file which can be opened in Microsoft Excel.
    /// Just add data...
    /// </summary>
    public ReportDataSet()
    {
    }

    /// <summary>
    /// The finalizer disposes the data set if Close was not called; after Close it finds null and
    /// does nothing.
    /// </summary>
    ~ReportDataSet()
    {
      if( ds != null )
      {
        ds.Dispose();
        ds = null;
      }
    }

    public void Start()
    {
      if( ds != null )
      {
        ds.Dispose();
      }

      // Start must run before Write, Flush or HasRows, since they all use ds without a null check;
      // calling it again discards any rows already written.
      ds = new DataSet( "Datos" );
    }

    /// <summary>
    /// The table holds three named columns plus columns named "0" to "100", so 104 columns in all;
    /// a row can only fill columns with those names.
    /// </summary>
    private void CreateTable()
    {

      DataTable tbl = new DataTable( "LISTADOS" );
      // dimesiones (id, posación, etc )

      tbl.Columns.Add("Clave" );
      // Values written to "Id" are converted to an integer, so a non-numeric string makes the row
      // fail.
      tbl.Columns.Add("Id", System.Type.GetType("System.Int32") );
      tbl.Columns.Add("Codigo");
      
      for( int i = 0; i <= 100; i++ )
      {
        tbl.Columns.Add( i.ToString() );
      }
      
      ds.Tables.Add( tbl );
    }

    public bool Write( string[] fields, string[] values )
    {
      // The table is created lazily on the first Write, so an empty report has no table and
      // HasRows returns false.
      if( ds.Tables.Count == 0 )
      {
        CreateTable();
      }

      DataRow dr = ds.Tables["LISTADOS"].NewRow();

      // Fields and values are paired by index; values needs at least as many entries as fields,
      // and an unknown field name throws before the row is added.
      for( int i = 0; i < fields.Length; i++ )
      {
        dr[fields[i]] = values[i];
      }
      
      ds.Tables["LISTADOS"].Rows.Add( dr );

      return true;
    }
    /// <summary>
    /// Same as the array overload, for lists.
    /// </summary>
    public bool Write(System.Collections.Generic.List<string> fields, System.Collections.Generic.List<string> values )
    {
      if( ds.Tables.Count == 0 )
      {
        CreateTable();
      }

      DataRow dr = ds.Tables["LISTADOS"].NewRow();

      for( int i = 0; i < fields.Count; i++ )
      {
        dr[fields[i]] = values[i];
      }
      
      ds.Tables["LISTADOS"].Rows.Add( dr );

      return true;
    }

    /// <summary>
    /// After Close, every member except the finalizer fails until Start is called again.
    /// </summary>
    public void Close()
    {
      ds.Dispose();
      ds = null;
    }

    /// <summary>
    /// The file always goes to the same name in the application folder, replacing any earlier
    /// report.
    /// </summary>
    public void Flush()
    {
      // escribe un archivo XML para ser abierto luego, sin cabecera xml schema
      // sin informacion de tipos y que Excel importará perfectamente.

      ds.WriteXml( IniFiles.AppPath + "Listado.xml", XmlWriteMode.IgnoreSchema ); // de esta manera abrirá correctamente
    }

    public bool HasRows
    {
      get
      {
        // Only the first table is checked, which is "LISTADOS" when present.
        return ( ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 );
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

  /// <summary>
  /// DayData information about day assignment
  /// </summary>
  public struct DayData
  {
    public string DayTypeId;
    public string VariantId;
    public CommonData.EnterpriseRepository.VariantType VariantType;
  }
  /// <summary>
  /// EventDays settings about how to assign event (vacations, paidleave) to not/working day
  /// </summary>
  public enum EventDays
  {
    AllDays,
    IgnoreHolidays,
    OnlyWorkingDays
  }
  /// <summary>
  /// DateEvent event assignment information
  /// </summary>
  public struct DateEvent
  {
    public DateTime Start;
    public DateTime Ending;
    public string EventId;
    public EventDays ApplyTo;
  }
  /// <summary>
  /// DateVariant variant assignment information (special calendar and daytype)
  /// </summary>
  public struct DateVariant
  {
    public DateTime Start;
    public DateTime Ending;
    public string VariantId;
    public CommonData.EnterpriseRepository.VariantType VariantType;
  }
  /// <summary>
  /// LogCalendar struct for compose information to add in calendar's log
  /// </summary>
  public struct LogCalendar
  {
    /// <summary>
    /// OldValue day previus values
    /// </summary>
    public DayInfo OldValue;
    /// <summary>
    /// NewValue new calendar's values day
    /// </summary>
    public DayInfo NewValue;
  }
  /// <summary>
  /// DateHoliday Day's holiday information
  /// </summary>
  public struct DateHoliday
  {
    /// <summary>
    /// Date holiday day
    /// </summary>
    public string Date;
    /// <summary>
    /// DayType Id to holiday
    /// </summary>
    public string DayTypeId;
  }
  /// <summary>
  /// Day information about its day. dayType, variants, event
  /// </summary>
  public struct DayInfo
  {
    public string Date;
    public string DayTypeId;
    public string WorkdayId;
    public string EventId;
    public string VariantId;
    public CommonData.EnterpriseRepository.VariantType VariantType;
    public string Comments;
    public bool IsValid;
  }

  public enum SoftwareType
  {
    Lite = 1,
    Enterprise,
    Extractor,
    Atalaya2,
    SmallBusiness,
    Fundae,
  };

  /// <summary>
  /// Week is 0 and Month and Year follow as 1 and 2, so Day is 3 to keep the values unique.
  /// </summary>
  public enum Period
  {
    Day = 3,
    Week = 0,
    Month,
    Year,
    Never = 4
  };

  public struct EmployeeDay
  {
    public string IdEmployee;
    public string Date;
  }


  public struct InfoCalendarEmployee
  {
    public string IdEmployee;
    public string IdCalendar;
  }
}
