/*
 * A NullCommander whose Protocol is set to Protocols.TxcvrNull when it is constructed.
 */
namespace ELREVEX.Communication.Commanders;

using ELREVEX.Infrastructure.Mag;

public class TxcvrNullCommander : NullCommander
{
    public TxcvrNullCommander()
    {
        Protocol = Protocols.TxcvrNull;
    }
}
