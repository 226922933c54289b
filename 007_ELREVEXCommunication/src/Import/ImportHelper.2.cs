namespace ELREVEX.Communication.Import;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using CsvHelper;
using CsvHelper.Configuration;
using Microsoft.Data.SqlClient;

using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Import;

/// <summary>
/// Per-type logic for mag data imports that run inside one SQL transaction.
/// </summary>
internal interface IImportHelper
{
    string ImportTypeName { get; set; }
    int ImportedLineCount { get; set; }
    IImportReporter ErrorReporter { get; set; }

    string CreateHeader(MagDataImportArgs args);
    void Init(SqlTransaction transaction, MagDataImportArgs args);
    /// <summary>
    /// Returns one filter result for each checked field of the line; any rejected result marks the
    /// line.
    /// </summary>
    List<FilterResult> ParseAndFilterLine(CsvReader csvReader, DateTime lineDateTime);
    void QueueCurrentItem();
    void ClearCurrentItem();
    /// <summary>
    /// Saves the buffered entities. forceSave flushes a partial buffer, for example at the end of a
    /// file.
    /// </summary>
    Task<bool> ConsumeEntityBufferAsync(CancellationToken cancellationToken, bool forceSave = false);
}

/// <summary>
/// The outcome of checking one field; MemberMap and RejectReason can be null when nothing was
/// rejected.
/// </summary>
internal struct FilterResult
{
    public bool IsRejected;

    public ImportFilterBehavior ImportFilterBehavior;
    public MemberMap? MemberMap;
    public string? RejectReason;
}
