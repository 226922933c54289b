/*
 * Pairs a serial port name with its SerialPortType, stored as public fields.
 */
namespace ELREVEX.Infrastructure.VO;

public class SerialPortSelectionVO
{
    public string PortName;

    public SerialPortType PortType;
}
