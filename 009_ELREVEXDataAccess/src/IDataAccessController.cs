/*
 * Declares whole-database operations: creating a new database for a survey and magnetometer
 * structure, backing up a list of surveys to a file, and restoring from restore arguments. Each
 * one reports progress and takes a cancellation token.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Progress;
using ELREVEX.Infrastructure.VO;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ELREVEX.DataAccess
{
	public interface IDataAccessController
	{
		void CreateNewDatabase(SurveyVO survey, MagStructure stru, IProgress<ProgressReportArgs> progress, CancellationToken token);
		void Backup(List<SurveyVO> surveyList, string backupFilePath, IProgress<ProgressReportArgs> progress, CancellationToken cancellationToken);
		string Restore(DatabaseRestoreArgs args, IProgress<ProgressReportArgs> progress, CancellationToken cancellationToken);
	}
}
