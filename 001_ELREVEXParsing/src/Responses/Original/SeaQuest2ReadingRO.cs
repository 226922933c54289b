/*
 * Reuses all SeaQuest parsing and only relabels the mag type and name after the base constructor
 * has run.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
	public class SeaQuest2ReadingRO : SeaQuestReadingRO
	{
		public SeaQuest2ReadingRO()
		{
			ResponseName = GetType().Name;
			MagType = MagType.SeaQuest2;
			MagName = "SeaQuest2";
			InitializeNullableFields();
		}
	}
}
