namespace CommonData.EnterpriseRepository
{
    /// <summary>
    /// A field carried by a device command (TerminalesComandosCampos.Fields).
    /// </summary>
    public class DeviceCommandField
    {
    }
}
