/*
 * Shared base for typed CSV importers that turn rows into items of type T and save them as TEntity
 * rows through Entity Framework. Init binds a BOBDbContext to an existing SqlTransaction and keeps
 * the class maps. ParseAndFilterLine resets CurrentItem and lets the subclass fill it through
 * HandleRow. QueueCurrentItem then converts the item and appends it to EntityBuffer, and
 * ConsumeEntityBufferAsync writes that buffer in batches within the same transaction.
 * IImportHelper exposes these steps so a caller can run several helpers in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CsvHelper;
using CsvHelper.Configuration;
using ELREVEX.DataAccess.EFCore;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Import;
using ELREVEX.Infrastructure.VO;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Prism.Events;

namespace ELREVEX.Communication.Import
{
    abstract class ImportHelper<T, TEntity> : ReadingImporterBase<T>, IImportHelper where T : class where TEntity : class
	{
	    #region IImportHelper

        public string ImportTypeName { get; set; }

	    public T CurrentItem { get; set; }

	    public List<ClassMap> ClassMaps { get; set; }

	    public SqlConnection DbConnection { get; set; }

	    public SqlTransaction DbTransaction { get; set; }

        #endregion

        /// <summary>
        /// Entities are written once this many are buffered, unless a forced save flushes a smaller
        /// remainder.
        /// </summary>
        protected readonly int SaveBatchSize = 1000;
        protected List<TEntity> EntityBuffer = new List<TEntity>();
        protected T LastItem;
	    
        protected BOBDbContext DbContext;
	    protected MagDataImportArgs ImportArgs;

        protected ImportHelper(IEventAggregator eventAggregator, IImportReporter errorReporter) 
            : base(eventAggregator, errorReporter)
        {
            // The buffer is cleared again at construction, so a helper always starts with nothing
            // pending.
            EntityBuffer.Clear();
        }

	    public virtual string CreateHeader(MagDataImportArgs args)
	    {
	        return string.Empty;
	    }

        /// <summary>
        /// Sets up the db context on the transaction and keeps the import settings.
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="args"></param>
        public virtual void Init(SqlTransaction transaction, MagDataImportArgs args)
        {
            // The context is created before the class maps are stored; if creation fails,
            // DbContext stays unset and ConsumeEntityBufferAsync tries again from DbTransaction.
            InitContext(transaction);
            ClassMaps = args.ClassMaps;
            ImportArgs = args;
        }

        /// <summary>
        /// Creates a db context on the connection of the given transaction
        /// and enlists it in that transaction.
        /// </summary>
        protected virtual void InitContext(SqlTransaction txn)
        {
            try
            {
                DbConnection = txn.Connection;
                DbTransaction = txn;
                DbContext = new BOBDbContext(DbConnection);
                // Enlisting the context in the caller's transaction means every batch saved
                // commits or rolls back together with that transaction.
                DbContext.Database.UseTransaction(DbTransaction);
                // Automatic change detection is switched off because entities are only added,
                // never edited, so the tracker need not rescan them.
                DbContext.ChangeTracker.AutoDetectChangesEnabled = false;
            }
            catch( Exception ex)
            {
                // Errors are reported to the user, not rethrown, so Init returns normally even
                // when no context exists.
                User.Tell($"An error occurred importing: {ex.AllMessages()}");
            }
        }

        #region ReadingImporterBase Abstract Class

        /// <summary>
        /// clears the current item and lets the derived class
        /// fill it from the row using the classmap
        /// </summary>
        /// <param name="csvReader"></param>
        /// <param name="lineDateTime"></param>
        /// <returns></returns>
        public List<FilterResult> ParseAndFilterLine(CsvReader csvReader, DateTime lineDateTime)
        {
            // CurrentItem is reset first, so a row the subclass rejects leaves nothing for
            // QueueCurrentItem to add.
            CurrentItem = null;
            // LineCount follows CsvHelper's current row number instead of counting calls.
            LineCount = csvReader.Parser.Row;
            return HandleRow(csvReader, lineDateTime);
        }

        public void QueueCurrentItem()
        {
            // A row that produced no item is skipped quietly, so callers can queue after every
            // row.
            if (CurrentItem == null)
            {
                return;
            }

            Add(CurrentItem);
        }

        /// <summary>
        /// clear current item field
        /// </summary>
        public void ClearCurrentItem()
        {
            CurrentItem = null;
        }


        protected abstract List<FilterResult> HandleRow(CsvReader csvReader, DateTime rowDateTime);

        protected abstract TEntity ConvertToEntity(T item);

        protected virtual List<FilterResult> Filter(ClassMap map, object obj, string line)
        {
            var result = new List<FilterResult>();
            foreach (var mm in map.MemberMaps)
            {
                // Only member maps that carry a filter function are checked; every failing member
                // adds its own rejected result and increments ErrorCount.
                if (mm is FilterableMemberMap filterableMemberMap && filterableMemberMap.FilterFunction != null )
                {
                    var passesFilter = filterableMemberMap.FilterFunction(obj, mm.Data.Member);
                    if (!passesFilter)
                    {
                        var fr = new FilterResult
                        {
                            IsRejected = true,
                            MemberMap = mm,
                            ImportFilterBehavior = filterableMemberMap.FilterBehavior,
                            RejectReason = mm.Data.Member.Name.DeCamelCap(true) + " not within filter criteria, excluded:"
                        };
                        result.Add(fr);
                        ErrorCount++;
                    }
                }
            }

            return result;
        }

        #endregion

        #region IImportHandler Interface Implementation

        /// <summary>
        /// Converts the item to an entity and buffers it for saving.
        /// </summary>
        /// <param name="item"></param>
        public void Add(T item)
        {
            // LastItem keeps the most recent queued item; each call adds exactly one entity and
            // one to ImportedLineCount.
            LastItem = item;
            var entity = ConvertToEntity(item);
            
            EntityBuffer.Add(entity);
            ImportedLineCount++;
        }

        /// <summary>
        /// do additional filtering based on values (per item)
        /// instead of column values alone
        /// </summary>
        /// <param name="item"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        protected virtual bool Filter(T item, string line)
        {
            return true;
        }

        /// <summary>
        /// True when any result asks to discard the reading or the line.
        /// </summary>
        protected virtual bool IsCurrentItemDiscarded(ref List<FilterResult> filterResults)
        {
            // Both discard behaviours count as discarding, so a single matching result is enough
            // regardless of the others.
            return filterResults.Any(fr => fr.ImportFilterBehavior.CompareTo(ImportFilterBehavior.DiscardReading()) == 0 
                || fr.ImportFilterBehavior.CompareTo(ImportFilterBehavior.DiscardLine()) == 0);
        }

        #endregion

        protected override void ApplyResult(FileImportResult<T> result)
        {

        }

		public virtual async Task<bool> ConsumeEntityBufferAsync(CancellationToken cancellationToken, bool forceSave = false)
		{
		    cancellationToken.ThrowIfCancellationRequested();
		    // Nothing is saved until a full batch has built up or a save is forced, and an empty
		    // buffer never saves.
		    if (!CanExecuteSave(forceSave))
		        return false;

		    if ((DbContext == null))
		    {
		        // A context is rebuilt from the stored transaction if none exists; if that also
		        // fails, the method returns false and the buffer is kept.
		        InitContext(DbTransaction);
		    }

		    if ((DbContext == null))
                return false;

            try
            {
                await DbContext.Set<TEntity>().AddRangeAsync(EntityBuffer, cancellationToken);
                // The buffer is cleared once the entities are added to the context, so the next
                // batch starts empty even if saving then fails.
                EntityBuffer.Clear();
                cancellationToken.ThrowIfCancellationRequested();
                // True only when at least one row was written.
                var rowsAffected = await DbContext.SaveChangesAsync(cancellationToken) > 0;
                cancellationToken.ThrowIfCancellationRequested();
                return rowsAffected;
            }
            catch (OperationCanceledException)
            {
                User.Tell("Importing cancelled", Infrastructure.Events.Errors.MessageTypes.Warning);
                return false;
            }
            catch (Exception ex)
            {
                User.Tell("An error occurred importing: " + ex.AllMessages());
                // The importer rolls the whole file back, so no batch is silently missing.
                throw;
            }
        }

        protected bool CanExecuteSave(bool forceSave)
        {
            // For example, 999 buffered entities wait unless forced, 1000 save, and a forced save
            // of 1 entity also saves.
            return EntityBuffer.Count > 0 && ( forceSave || EntityBuffer.Count >= SaveBatchSize);
        }
    }

    internal interface IImportHelper
    {
        string ImportTypeName { get; set; }
        int ImportedLineCount { get; set; }
        IImportReporter ErrorReporter { get; set; }

        string CreateHeader(MagDataImportArgs args);
        void Init(SqlTransaction transaction, MagDataImportArgs args);
        List<FilterResult> ParseAndFilterLine(CsvReader csvReader, DateTime lineDateTime);
        void QueueCurrentItem();
        void ClearCurrentItem();
        Task<bool> ConsumeEntityBufferAsync(CancellationToken cancellationToken, bool forceSave = false);
    }

    /// <summary>
    /// One filter outcome: whether the row was rejected, which behaviour applies, and optionally
    /// the member and reason that caused it.
    /// </summary>
    internal struct FilterResult
    {
        public bool IsRejected;

        public ImportFilterBehavior ImportFilterBehavior;
        public MemberMap? MemberMap;
        public string? RejectReason;
    }
}
