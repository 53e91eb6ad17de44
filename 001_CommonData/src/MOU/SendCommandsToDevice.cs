using CommonData.EnterpriseRepository;
using System.Collections.Generic;

namespace CommonData.MOU
{
    /// <summary>
    /// Callback type that receives a sequence of TerminalesComandos to send to a device.
    /// </summary>
    public delegate void SendCommandsToDevice(IEnumerable<TerminalesComandos> commands);
}
