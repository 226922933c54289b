/*
 * Inherits all parsing from TxcvrTimePromptRO and adds no fields or behavior.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
	public class ExplorerTimePromptRO : TxcvrTimePromptRO
	{
		public ExplorerTimePromptRO()
		{
		} 
	}
}
