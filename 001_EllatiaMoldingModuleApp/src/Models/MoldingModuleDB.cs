/*
 * Wraps one async SQLite connection. The constructor opens the database file and makes sure every
 * model table exists before the object is handed out. getDatabase then exposes that same
 * connection for all queries.
 */
namespace Ellatia.MoldingModule.App.Models
{
    public class MoldingModuleDB
    {
        readonly SQLite.SQLiteAsyncConnection database;

        public MoldingModuleDB(string dbPath)
        {
            // Each CreateTableAsync call is blocked on with Wait, so all tables exist when the
            // constructor returns. sqlite-net creates a missing table and adds columns for new
            // properties. A failure surfaces from the constructor as an AggregateException.
            database = new SQLite.SQLiteAsyncConnection(dbPath);
            database.CreateTableAsync<Jobcard>().Wait();
            database.CreateTableAsync<JobCardLabor>().Wait();
            database.CreateTableAsync<JobcardLineItem>().Wait();
            database.CreateTableAsync<JobCardLineItemMaterial>().Wait();
            database.CreateTableAsync<Shift>().Wait();
            database.CreateTableAsync<Pipe>().Wait();
            database.CreateTableAsync<MoldTally>().Wait();
            database.CreateTableAsync<MoldTallyRepair>().Wait();
            database.CreateTableAsync<OutboundLineItem>().Wait();
            database.CreateTableAsync<InboundPhoto>().Wait();
            database.CreateTableAsync<StatusOfPipe>().Wait();
            database.CreateTableAsync<StatusOfRepair>().Wait();
            database.CreateTableAsync<SyncVersion>().Wait();
            database.CreateTableAsync<TabletUser>().Wait();
            database.CreateTableAsync<ProductionSummary>().Wait();
            database.CreateTableAsync<ProductionSummaryLaborUsage>().Wait();
            database.CreateTableAsync<DownTimeEvent>().Wait();
            database.CreateTableAsync<RPTProcessingQC>().Wait();
            database.CreateTableAsync<SystemVariable>().Wait();
            database.CreateTableAsync<MaterialUsage>().Wait();
            database.CreateTableAsync<MaterialReceived>().Wait();
            database.CreateTableAsync<DeletedId>().Wait();
        }

        /// <summary>
        /// Returns the shared connection rather than a new one, so every caller goes through the
        /// same instance.
        /// </summary>
        public SQLite.SQLiteAsyncConnection getDatabase()
        {
            return database;
        }

    }
}
