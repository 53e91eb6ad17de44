/*
 * Result codes returned by device operations. Success is 1, not 0, and zero means no data. Most
 * failures are negative, but invalid parameter, buffer allocation and NONE are positive.
 */
namespace CommonData.Communications
{
    public enum DeviceError
    {
        SUCCESSED = 1,
        ERR_INVALID_PARAM = 4,
        ERR_NO_DATA = 0,
        ERROR_NOT_INIT = -1,
        ERROR_IO = -2,
        ERROR_SIZE = -3,
        ERROR_NO_SPACE = -4,
        NOT_CONNECTED = -7,
        ERROR_UNSUPPORT = -100,
        INCORRECT_DATA_LENGTH = (-10),
        DATA_ALREADY_EXISTS = (-5),
        ERROR_ALOCATING_BUFFER = 101,
        NONE = 1024,
        SHORTKEYSTATUSREPEATED = (-15001),
        SHORTKEYDESCRIPTIONREPEATED = (-15002)
    }
}
