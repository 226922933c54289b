/*
 * Both overrides are empty, so this commander adds no commands of its own beyond CommanderBase.
 */
namespace ELREVEX.Communication.NotUsed
{
    public class TxcvrSyn2MpCommander : Commanders.CommanderBase, Commanders.ICommander
    {
        protected override void LoadCommandList()
        {
        }

        #region InitCommands
        public override void InitCommands()
        {
        }

        #endregion

    }
}
