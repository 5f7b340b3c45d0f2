/*
 * Acts as the app's local data access layer. It reads and writes job cards, shifts, mold tallies,
 * pipes, materials, photos, downtime events, QC records and production summaries, and it computes
 * per-shift production figures. Every method works through the connection returned by
 * App.Database.getDatabase(), the class keeps no state of its own, and string ids are usually
 * parsed into Guids before querying. Most per-shift figures first load the Shift and then select
 * rows of that shift's job card inside a 24-hour window starting at Shift.Date, so they cover the
 * whole day rather than one ShiftId. Two writes carry extra steps: deleting a tally also records a
 * DeletedId row, and saving a material usage first closes other open usages of the same material
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Ellatia.MoldingModule.App.Models;
using Xamarin.Essentials;

namespace Ellatia.MoldingModule.App.Services
{
    /// <summary>
    /// DataStore has no fields, and all of its instances go through the same static App.Database
    /// accessor. new Guid(...) throws on malformed or null text. Methods without a try block pass
    /// that exception to the caller, while the ones that wrap their work in try/catch return 0, 1
    /// or an empty list instead.
    /// </summary>
    public class DataStore : IDataStore
    {

        /// <summary>
        /// The constructor does no setup, so an instance can be used at once; the connection is
        /// fetched on each call.
        /// </summary>
        public DataStore()
        {


        }


        /// <summary>
        /// Removes one MoldTally by its Guid primary key and returns the number of rows removed,
        /// which is 0 when no tally has that id.
        /// </summary>
        public async Task<int> DeleteMold(string id)
        {
            var Id = new Guid(id);
            var ret = await App.Database.getDatabase().DeleteAsync<MoldTally>(Id);
            // The DeletedId row is keyed by a fresh Guid, and EntityId carries the removed tally's
            // id, along with App.UserId and the local time. An unknown id therefore writes no
            // DeletedId row at all.
            if (ret > 0)
            {
                //we have deleted something, add it to the deleted list for syncing
                await App.Database.getDatabase().InsertAsync(new DeletedId() { Id = Guid.NewGuid(), EntityId = Id, Entity = "MoldTally", DeletedBy = App.UserId, DeletedOn = DateTimeOffset.Now });
            }
            return ret;
        }

        /// <summary>
        /// Empties 22 tables in turn, SyncVersion and DeletedId among them, so sync bookkeeping and
        /// pending deletion records go along with the data. Each delete is awaited separately with
        /// no transaction in this code, so an exception partway leaves the earlier tables already
        /// empty and the later ones untouched.
        /// </summary>
        public async Task<int> ResetDatabase()
        {
            await App.Database.getDatabase().DeleteAllAsync<Jobcard>();
            await App.Database.getDatabase().DeleteAllAsync<JobCardLabor>();
            await App.Database.getDatabase().DeleteAllAsync<JobcardLineItem>();
            await App.Database.getDatabase().DeleteAllAsync<JobCardLineItemMaterial>();
            await App.Database.getDatabase().DeleteAllAsync<Shift>();
            await App.Database.getDatabase().DeleteAllAsync<Pipe>();
            await App.Database.getDatabase().DeleteAllAsync<MoldTally>();
            await App.Database.getDatabase().DeleteAllAsync<MoldTallyRepair>();
            await App.Database.getDatabase().DeleteAllAsync<OutboundLineItem>();
            await App.Database.getDatabase().DeleteAllAsync<InboundPhoto>();
            await App.Database.getDatabase().DeleteAllAsync<StatusOfPipe>();
            await App.Database.getDatabase().DeleteAllAsync<StatusOfRepair>();
            await App.Database.getDatabase().DeleteAllAsync<SyncVersion>();
            await App.Database.getDatabase().DeleteAllAsync<TabletUser>();
            await App.Database.getDatabase().DeleteAllAsync<ProductionSummary>();
            await App.Database.getDatabase().DeleteAllAsync<ProductionSummaryLaborUsage>();
            await App.Database.getDatabase().DeleteAllAsync<DownTimeEvent>();
            await App.Database.getDatabase().DeleteAllAsync<RPTProcessingQC>();
            await App.Database.getDatabase().DeleteAllAsync<SystemVariable>();
            await App.Database.getDatabase().DeleteAllAsync<MaterialUsage>();
            await App.Database.getDatabase().DeleteAllAsync<MaterialReceived>();
            await App.Database.getDatabase().DeleteAllAsync<DeletedId>();

           // The result is always 0, whatever was deleted, so callers cannot read a row count from
           // it.
           return 0;
           
        }

        /// <summary>
        /// InsertOrReplaceAsync inserts a new row or overwrites the row with the same primary key,
        /// so this and the other Add methods also serve as updates. The returned int is the
        /// affected row count.
        /// </summary>
        public async Task<int> AddMoldItemAsync(MoldTally moldTally)
        {
            return await App.Database.getDatabase().InsertOrReplaceAsync(moldTally);
        }

        /// <summary>
        /// Same insert-or-overwrite pattern as AddMoldItemAsync, keyed by the repair's own primary
        /// key.
        /// </summary>
        public async Task<int> AddRepairAsync(MoldTallyRepair repair)
        {
            return await App.Database.getDatabase().InsertOrReplaceAsync(repair);
        }

        /// <summary>
        /// Insert-or-overwrite of one QC record by its primary key.
        /// </summary>
        public async Task<int> AddRPTProcessingQCAsync(RPTProcessingQC item)
        {
            return await App.Database.getDatabase().InsertOrReplaceAsync(item);
        }

        /// <summary>
        /// Insert-or-overwrite of one downtime event by its primary key.
        /// </summary>
        public async Task<int> AddDownTimeEventItemAsync(DownTimeEvent item)
        {
            return await App.Database.getDatabase().InsertOrReplaceAsync(item);
        }

        /// <summary>
        /// Insert-or-overwrite of one shift by its primary key.
        /// </summary>
        public async Task<int> AddShiftAsync(Shift shift)
        {
            return await App.Database.getDatabase().InsertOrReplaceAsync(shift);
        }

        /// <summary>
        /// Insert-or-overwrite of one material receipt. QtyUsed is computed by the Get methods, not
        /// here.
        /// </summary>
        public async Task<int> AddMaterialReceivedAsync(MaterialReceived materialReceived)
        {
            return await App.Database.getDatabase().InsertOrReplaceAsync(materialReceived);
        }

        /// <summary>
        /// Saving a usage closes every other open usage of the same material type before the new
        /// one is written. It looks up the MaterialReceived that the usage points to, then queries
        /// usages with no DateEnd whose receipt has the same MaterialType. It stamps each of them
        /// with the new usage's Date, saves them, and only then saves the new usage. Example:
        /// usages A and B of type X are open, and saving C of type X dated 14:00 ends A and B at
        /// 14:00 while C stays open.
        /// </summary>
        public async Task<int> AddMaterialUsageAsync(MaterialUsage materialUsage)
        {
            //we need to close out other open usages AND stop using

            var allreceived = await App.Database.getDatabase().FindAsync<MaterialReceived>(materialUsage.MaterialReceived);
            // The Id exclusion matters when an existing usage is saved again, because without it
            // the usage would close itself with its own Date. If the receipt is not found,
            // allreceived is null and reading MaterialType throws, so nothing is closed or saved.
            var allreceivedother = await App.Database.getDatabase().QueryAsync<MaterialUsage>("select MaterialUsage.* from MaterialUsage join MaterialReceived on MaterialUsage.MaterialReceived = MaterialReceived.id and MaterialReceived.MaterialType=? and MaterialUsage.dateend is null where MaterialUsage.id <> ?",allreceived.MaterialType,materialUsage.Id);
            foreach (var mu in allreceivedother)
            { 
                mu.DateEnd = materialUsage.Date;
                // Each closed usage is flagged with isDirty before it is written back, so the
                // stored row carries the flag.
                mu.isDirty = true;
                await App.Database.getDatabase().InsertOrReplaceAsync(mu);
            } 


            // The new usage is written last, and only its row count is returned; the closed
            // usages' counts are not added.
            return await App.Database.getDatabase().InsertOrReplaceAsync(materialUsage);
        }

         /// <summary>
         /// Insert-or-overwrite of one photo by its primary key.
         /// </summary>
         public async Task<int> AddInboundPhotoAsync(InboundPhoto item)
        {
            return await App.Database.getDatabase().InsertOrReplaceAsync(item); 
        }

        /// <summary>
        /// Parses the photo id and looks the photo up by primary key.
        /// </summary>
        public async Task<InboundPhoto> GetInboundPhotoAsync(string picid)
        {
            var id = new Guid(picid);
            return await App.Database.getDatabase().FindAsync<InboundPhoto>(id);

        }

        /// <summary>
        /// Returns the photos attached to one record whose PhotoType equals mode exactly; a mode
        /// that matches nothing gives an empty list.
        /// </summary>
        public async Task<IEnumerable<InboundPhoto>> GetInboundPhotosAsync(string moldtallyid, string mode)
        {
            var recordid = new Guid(moldtallyid);
            return await App.Database.getDatabase().Table<InboundPhoto>().Where(en => en.RecordId == recordid && en.PhotoType == mode).ToListAsync(); 
           
        }

        /// <summary>
        /// Passes the id string straight to FindAsync as the key, with no Guid parsing.
        /// </summary>
        public async Task<Jobcard> GetItemAsync(string id)
        {
            return await App.Database.getDatabase().FindAsync<Jobcard>(id); 
        }

        /// <summary>
        /// Finds the labor usage row for one labor type on one production summary. FirstOrDefault
        /// gives null when there is none and the first row when several match.
        /// </summary>
        public async Task<ProductionSummaryLaborUsage> GetProductionSummaryLaborUsage(string laborid, string productioncardid)
        {
            var recordid = new Guid(productioncardid);
            return await App.Database.getDatabase().Table<ProductionSummaryLaborUsage>().Where(en => en.LaborType == laborid && en.ProductionCardSummaryId == recordid).FirstOrDefaultAsync();
        }


        /// <summary>
        /// All repairs logged against one tally, returned as a List.
        /// </summary>
        public async Task<List<MoldTallyRepair>> GetRepairsAsync(string tallyid)
        {
            var recordid = new Guid(tallyid);

                return await App.Database.getDatabase().Table<MoldTallyRepair>().Where(en => en.MoldTallyId == recordid).ToListAsync();
        }
        /// <summary>
        /// Labor rows of one job card, matched on JobCardId.
        /// </summary>
        public async Task<IEnumerable<JobCardLabor>> GetJobCardLaborAsync(string id)
        {
            var recordid = new Guid(id);
            return await App.Database.getDatabase().Table<JobCardLabor>().Where(en => en.JobCardId == recordid).ToListAsync();
        }


        /// <summary>
        /// Materials of one job card line item, matched on LineItemId.
        /// </summary>
        public async Task<IEnumerable<JobCardLineItemMaterial>> GetJobCardLineItemMaterials(string lineitemid)
        {
            var recordid = new Guid(lineitemid);
            return await App.Database.getDatabase().Table<JobCardLineItemMaterial>().Where(en => en.LineItemId == recordid).ToListAsync();
        }

        /// <summary>
        /// SyncVersion is keyed by an int, so no Guid parsing is needed.
        /// </summary>
        public async Task<SyncVersion> GetSyncVersionAsync(int id)
        {
            return await App.Database.getDatabase().FindAsync<SyncVersion>(id);
        }
        /// <summary>
        /// Returns every stored job card.
        /// </summary>
        public async Task<IEnumerable<Jobcard>> GetItemsAsync(bool forceRefresh = false)
        {
            return await App.Database.getDatabase().Table<Jobcard>().ToListAsync();
        }

        /// <summary>
        /// Collects the shift's tallies through GetShiftLineItemsAsync, takes their PipeIds and
        /// fetches the Pipe rows whose Id is among them. A pipe listed by several tallies comes
        /// back once, and a shift with no tallies gives an empty list.
        /// </summary>
        public async Task<IEnumerable<Pipe>> GetShiftPipesAsync(string shiftId)
        {
            var items = await GetShiftLineItemsAsync(shiftId);

            IEnumerable<Guid> shiftPipeIds = items.Select(x => x.PipeId);

            return await App.Database.getDatabase().Table<Pipe>().Where(x => shiftPipeIds.Contains(x.Id)).ToListAsync();

        }

        /// <summary>
        /// Returns every stored job card, the same rows as the parameterless overload.
        /// </summary>
        public async Task<IEnumerable<Jobcard>> GetItemsAsync(string jobcardid, bool forceRefresh = false)
        {
            return await App.Database.getDatabase().Table<Jobcard>().ToListAsync();
        }

        /// <summary>
        /// Looks up a job card by the raw string key.
        /// </summary>
        public async Task<Jobcard> GetJobcardAsync(string id)
        {
            return await App.Database.getDatabase().FindAsync<Jobcard>(id);
        }

        /// <summary>
        /// Looks up a line item by the raw string key.
        /// </summary>
        public async Task<JobcardLineItem> GetLineItemAsync(string id)
        {
            return await App.Database.getDatabase().FindAsync<JobcardLineItem>(id);
        }

        /// <summary>
        /// Returns every stored job card.
        /// </summary>
        public async Task<IEnumerable<Jobcard>> GetJobcardsAsync(bool forceRefresh = false)
        {
            return await App.Database.getDatabase().Table<Jobcard>().ToListAsync();
        }

        /// <summary>
        /// Line items belonging to one job card.
        /// </summary>
        public async Task<IEnumerable<JobcardLineItem>> GetLineItemsAsync(string jobcardid, bool forceRefresh = false)
        {
            var jcid = new Guid(jobcardid);
            return await App.Database.getDatabase().Table<JobcardLineItem>().Where(en=>en.JobCardId == jcid).ToListAsync();
        }

        /// <summary>
        /// Shifts recorded against one job card line item.
        /// </summary>
        public async Task<IEnumerable<Shift>> GetShiftsAsync(string lineitemid, bool forceRefresh = false)
        {
            var lid = new Guid(lineitemid);
            return await App.Database.getDatabase().Table<Shift>().Where(en => en.JobCardLineItemId == lid).ToListAsync();
        }

        /// <summary>
        /// Returns shifts that match all five values. Date is compared for exact equality, so a
        /// stored time part that differs from the one passed in gives no match.
        /// </summary>
        public async Task<IEnumerable<Shift>> FindShiftsAsync(string Action, string ShiftDayNight, DateTime Date, string JobCardId, string JobCardLineItemId)
        {
            var lid = new Guid(JobCardLineItemId);
            var jid = new Guid(JobCardId);
            return await App.Database.getDatabase().Table<Shift>().Where(en => en.JobCardLineItemId == lid && en.JobCardId == jid && en.Date == Date && en.Action == Action && en.ShiftDayNight == ShiftDayNight).ToListAsync();
        }

        /// <summary>
        /// Looks up a shift by the raw string key.
        /// </summary>
        public async Task<Shift> GetShiftAsync(string id)
        {
            return await App.Database.getDatabase().FindAsync<Shift>(id);
        }

        /// <summary>
        /// Looks up a line item by the raw string key; it gives the same result as
        /// GetLineItemAsync.
        /// </summary>
        public async Task<JobcardLineItem> GetJobCardLineItemAsync(string id)
        {
            return await App.Database.getDatabase().FindAsync<JobcardLineItem>(id);
        }

        /// <summary>
        /// Reads a SystemVariable's strValue as a decimal and returns 0 when it is missing or not
        /// numeric.
        /// </summary>
        public async Task<decimal> GetDecimalSV(string id)
        {
            decimal value;
            value = 0;
            try
            {
                var sv = await App.Database.getDatabase().FindAsync<SystemVariable>(id);
                // TryParse leaves value at 0 when the text is not a number and uses the current
                // culture. For example, "12.5" gives 12.5 but "abc" gives 0.
                decimal.TryParse(sv.strValue, out value);
            }
            catch
            {
                // A missing variable or a failed lookup ends here and keeps the default 0, so
                // callers cannot tell an absent variable from a stored zero.
                ;//not found
            }
            return value;
        }


        /// <summary>
        /// String counterpart of GetDecimalSV: a missing variable, a failed lookup or a null
        /// strValue all yield an empty string, never null.
        /// </summary>
        public async Task<String> GetStringSV(string id)
        {
            string value;
            value = "";
            try
            {
                var sv = await App.Database.getDatabase().FindAsync<SystemVariable>(id);
                value = sv.strValue??"";
                
            }
            catch
            {
                ;//not found
            }
            return value;
        }

        /// <summary>
        /// Shifts whose isActive flag is set, across all job cards.
        /// </summary>
        public async Task<IEnumerable<Shift>> GetActiveShiftsAsync(bool forceRefresh = false)
        {
            return await App.Database.getDatabase().Table<Shift>().Where(en=>en.isActive).ToListAsync();
        }

        /// <summary>
        /// Loads the job card's receipts and sets each one's QtyUsed by calling MaterialUsed once
        /// per receipt, so the figure reflects the usage rows at call time. QtyUsed is only set on
        /// the returned objects and is not saved here.
        /// </summary>
        public async Task<IEnumerable<MaterialReceived>> GetMaterialReceivedAsync(string jobcardid, bool forceRefresh = false)
        {
            var id = new Guid(jobcardid);
             var l = await App.Database.getDatabase().Table<MaterialReceived>().Where(en => en.JobCardId == id).ToListAsync();
            foreach (var m in l)
            {
                m.QtyUsed = await MaterialUsed(m.Id.ToString()??"");
            }
            return l;
        }

        /// <summary>
        /// Usage rows drawn from one receipt, matched on the MaterialReceived key.
        /// </summary>
        public async Task<IEnumerable<MaterialUsage>> GetMaterialUsageAsync(string id)
        {
           var mid = new Guid(id);
            return await App.Database.getDatabase().Table<MaterialUsage>().Where(en => en.MaterialReceived == mid).ToListAsync();
        }

        /// <summary>
        /// Fills QtyUsed the same way for one receipt. There is no catch, so an id with no receipt
        /// fails when m.Id is read instead of returning null.
        /// </summary>
        public async Task<MaterialReceived> GetMaterialReceivedByIdAsync(string id)
        {
            var mid = new Guid(id);
            var m = await App.Database.getDatabase().FindAsync<MaterialReceived>(mid);
            m.QtyUsed = await MaterialUsed(m.Id.ToString()??""); 
            return m;

        }

        /// <summary>
        /// Parses the usage id and looks it up by primary key.
        /// </summary>
        public async Task<MaterialUsage> GetMaterialUsageByIdAsync(string id)
        {
            var mid = new Guid(id);
            return await App.Database.getDatabase().FindAsync<MaterialUsage>(mid);
        }

        /// <summary>
        /// Estimates injected volume for the shift's day. Tallies of the shift's job card whose
        /// StartInjection falls in [Shift.Date, Shift.Date + 1 day) each add FastGPM × fast-phase
        /// minutes + SlowGPM × slow-phase minutes. There is no catch, so a missing shift or a
        /// malformed id throws.
        /// </summary>
        public async Task<decimal> GetFlowAmountInShift(string shiftId)
        {
            //total flow amount (gallons) during a shift. 

            decimal flowAmount = 0;

            var mtlist = new List<MoldTally>();
            var sid = new Guid(shiftId);

            var shift = await App.Database.getDatabase().FindAsync<Shift>(sid);
            var date =  shift.Date;

            var enddate = shift.Date.AddDays(1);

            // The database query narrows only by job card and a non-null StartInjection. The day
            // window is applied in memory on StartInjection's DateTime part, which is the clock
            // time in the value's own offset.
            mtlist = await App.Database.getDatabase().Table<MoldTally>().Where(en => en.JobCardId == shift.JobCardId && en.StartInjection != null).ToListAsync();
            mtlist = mtlist.Where(en => en.StartInjection.Value.DateTime >= date && en.StartInjection.Value.DateTime < enddate).ToList();


            foreach (var m in mtlist)
            {
                // Tallies lacking any of the three timestamps are skipped. Example: FastGPM 10 for
                // the 3 minutes from StartInjection to StartSlowInjection, then SlowGPM 2 for the
                // 5 minutes to EndInjection, adds 10×3 + 2×5 = 40. Partial minutes count, so 90
                // seconds is 1.5.
                if (m.StartInjection != null && m.StartSlowInjection != null && m.EndInjection != null)
                flowAmount = flowAmount + ( ((decimal)m.FastGPM* ( (decimal)m.StartSlowInjection.Value.Subtract(m.StartInjection.Value).TotalMinutes))+ ((decimal)m.SlowGPM * (decimal)m.EndInjection.Value.Subtract(m.StartSlowInjection.Value).TotalMinutes));
            }
             
            return flowAmount;
        }


        /// <summary>
        /// Parses the id and looks the pipe up by its Guid key.
        /// </summary>
        public async Task<Pipe> GetPipeAsync(string id)
        {
            return await App.Database.getDatabase().FindAsync<Pipe>(new Guid(id));
        }

        /// <summary>
        /// Trimming makes leading or trailing spaces in the entered pin irrelevant, while the
        /// stored Pin must match exactly. A null pin throws, and no match returns null.
        /// </summary>
        public async Task<TabletUser> GetUserByPinAsync(string pin)
        {
            pin = pin.Trim();
            return await App.Database.getDatabase().Table<TabletUser>().FirstOrDefaultAsync(en => en.Pin == pin);
        }

        /// <summary>
        /// Any exception while reading, for example an unreadable table, returns an empty list
        /// instead of failing.
        /// </summary>
        public async Task<IEnumerable<TabletUser>> GetUsersAsync()
        {
            try
            {
                return await App.Database.getDatabase().Table<TabletUser>().ToListAsync();
            }
            catch (Exception)
            {
                return new List<TabletUser>();
            }
        }

        /// <summary>
        /// Looks up one tally by the string key passed straight to FindAsync. The parameterless
        /// overload further down returns every tally instead.
        /// </summary>
        public async Task<MoldTally> GetAllMoldShiftLineItemsAsync(string id)
        {
            return await App.Database.getDatabase().FindAsync<MoldTally>(id);
        }

        /// <summary>
        /// Returns tallies of one shift that have been molded and whose pipe status is either
        /// absent or accepted, earliest molding first. The inner join on pipe drops tallies without
        /// a Pipe row, and the left join keeps tallies that have no StatusOfPipe. A failed query
        /// returns the empty list created up front.
        /// </summary>
        public async Task<IEnumerable<MoldTally>> GetOutboundShiftLineItemsAsync(string shiftid)
        {
            var l = new List<MoldTally>();
            try
            {
                l = await App.Database.getDatabase().QueryAsync<MoldTally>(
                "select moldtally.* from moldtally join pipe on moldtally.pipeid = pipe.id left join StatusOfPipe on StatusOfPipe.Id = MoldTally.StatusOfPipeId where moldtally.shiftid = ? and (StatusOFPipe.id is null or StatusOfPipe.Accepted=1) and MoldTally.MoldingCreatedOn is not null order by MoldTally.MoldingCreatedOn",
                 shiftid  
                 );
            }

            catch (Exception)
            {
            }
            return l;
        }

        /// <summary>
        /// Looks up one tally by the raw string key.
        /// </summary>
        public async Task<MoldTally> GetMoldLineItemAsync(string id)
        {
            return await App.Database.getDatabase().FindAsync<MoldTally>(id);
        }

        /// <summary>
        /// Looks up one QC record by the raw string key.
        /// </summary>
        public async Task<RPTProcessingQC> GetRPTProcessingQC(string id)
        {
            return await App.Database.getDatabase().FindAsync<RPTProcessingQC>(id);
        }

        /// <summary>
        /// Every tally whose ShiftId matches. GetShiftPipesAsync builds its pipe list from this.
        /// </summary>
        public async Task<IEnumerable<MoldTally>> GetShiftLineItemsAsync(string shiftid)
        {
            var s = new Guid(shiftid);

            return await App.Database.getDatabase().Table<MoldTally>().Where(en => en.ShiftId == s).ToListAsync();
        }

        /// <summary>
        /// Pairs each tally of the shift's job card, not only this shift's, with its QC rows by
        /// PipeId, as a left outer join over two lists loaded up front. A tally with no QC row
        /// appears once with RPTProcessingQC null, and one whose pipe has two QC rows appears
        /// twice.
        /// </summary>
        public async Task<IEnumerable<RPTMoldTallyViewModel>> GetRPTMoldTallyViewModelAsync(string shiftid)
        {

            var s = new Guid(shiftid);
            var shift = await App.Database.getDatabase().FindAsync<Shift>(s);
            var tallies = await App.Database.getDatabase().Table<MoldTally>().Where(en => en.JobCardId == shift.JobCardId).ToListAsync();
            var rpts = await App.Database.getDatabase().Table<RPTProcessingQC>().Where(en => en.JobCardId == shift.JobCardId).ToListAsync();
            
            // The query is deferred, so each enumeration redoes the join over the loaded lists
            // without reading the database again. A missing shift fails earlier, when its
            // JobCardId is read.
            var query = from mt in tallies
                           join rpt in rpts on mt.PipeId equals rpt.PipeId into gj
                           from matchingRpt in gj.DefaultIfEmpty()
                           select new RPTMoldTallyViewModel
                           {
                               MoldTally = mt,
                               RPTProcessingQC = matchingRpt
                           };

            return query;
        }

        /// <summary>
        /// Downtime events logged against one shift.
        /// </summary>
        public async Task<IEnumerable<DownTimeEvent>> GetDownTimeEventsAsync(string shiftid)
        {
            var s = new Guid(shiftid);

            return await App.Database.getDatabase().Table<DownTimeEvent>().Where(en => en.ShiftId == s).ToListAsync();
        }

        /// <summary>
        /// Returns the event with this id, or null when there is none.
        /// </summary>
        public async Task<DownTimeEvent> GetDownTimeEventAsync(string eventid)
        {
            var s = new Guid(eventid);

            return await App.Database.getDatabase().Table<DownTimeEvent>().FirstOrDefaultAsync(en => en.Id == s);
        }

        /// <summary>
        /// Tallies of one shift with MoldingCreatedOn set.
        /// </summary>
        public async Task<IEnumerable<MoldTally>> GetShiftLineItemsMoldedAsync(string shiftid)
        {
            var s = new Guid(shiftid);

            return await App.Database.getDatabase().Table<MoldTally>().Where(en => en.ShiftId == s && en.MoldingCreatedOn != null).ToListAsync();
        }

        /// <summary>
        /// Every tally in the database, unfiltered.
        /// </summary>
        public async Task<IEnumerable<MoldTally>> GetAllMoldShiftLineItemsAsync()
        {
            return await App.Database.getDatabase().Table<MoldTally>().ToListAsync();
        }

        /// <summary>
        /// Returns the first pipe of the job card whose PipeODId, PipeWTId and PipeNo all match
        /// exactly, or null.
        /// </summary>
        public async Task<Pipe> FindPipeAync(string jobcardid, string oDId, string wTId, string colorband, string pipeNo)
        {
            var JobCardId = new Guid(jobcardid);
            return await App.Database.getDatabase().Table<Pipe>().FirstOrDefaultAsync(en => en.JobCardId == JobCardId && en.PipeODId == oDId && en.PipeWTId == wTId && en.PipeNo == pipeNo);

        }

        /// <summary>
        /// Statuses sorted by SortOrder. Any exception gives an empty list.
        /// </summary>
        public async Task<IEnumerable<StatusOfPipe>> GetStatusOfPipesAsync()
        {
            try
            {
                return await App.Database.getDatabase().Table<StatusOfPipe>().OrderBy(en => en.SortOrder).ToListAsync().ConfigureAwait(false);
            }
            catch (Exception)
            {
                return new List<StatusOfPipe>();
            }
        }

        /// <summary>
        /// Same SortOrder ordering as GetStatusOfPipesAsync, but exceptions reach the caller.
        /// </summary>
        public async Task<IEnumerable<StatusOfRepair>> GetStatusOfRepairsAsync()
        {
            return await App.Database.getDatabase().Table<StatusOfRepair>().OrderBy(en => en.SortOrder).ToListAsync().ConfigureAwait(false);
        }
        /// <summary>
        /// The next production series number is the highest ProdSeriesNo among the job card's
        /// tallies plus one. Example: a highest value of 41 gives 42. No tallies, a null
        /// ProdSeriesNo on the top row, a malformed id or a failed query all give 1.
        /// </summary>
        public async Task<int> GetNextProdNumber(string jobcardid)
        {
            var i = 0;
            try
            {
                var JobCardId = new Guid(jobcardid);
                var mt = await App.Database.getDatabase().Table<MoldTally>().Where(x => x.JobCardId == JobCardId).OrderByDescending(en => en.ProdSeriesNo).FirstOrDefaultAsync().ConfigureAwait(false);
                 
                if (mt != null)
                {
                    if (mt.ProdSeriesNo.HasValue)
                    {
                        i = mt.ProdSeriesNo.Value;
                    }
                } 
            }
            catch (Exception)
            {
            }
            return i + 1;
        }
        /// <summary>
        /// Counts tallies of this exact ShiftId with CreatedOn set. Unlike the footage figures
        /// below, it does not use a job card and date window, and any failure returns 0.
        /// </summary>
        public async Task<int> GetInboundCountPerShift(string shiftid)
        {
            int cnt;
            cnt = 0;
            try
            {
                cnt = await App.Database.getDatabase()
             .ExecuteScalarAsync<int>("select count(id) from MoldTally where shiftid = ? and CreatedOn is not null", shiftid);
            }
            catch (Exception)
            {
            }
            return cnt;
        }
        
        /// <summary>
        /// Sums pipe CurrentLength for tallies of the shift's job card whose CreatedOn falls in the
        /// 24-hour window from Shift.Date. Other shifts of that job card on the same day are
        /// included. A missing shift or a query error returns 0.
        /// </summary>
        public async Task<decimal> GetInboundFootagePerShift(string shiftid)
        {
            decimal footage;
            footage = 0;
            try
            {
                var s = await App.Database.getDatabase().FindAsync<Shift>(shiftid);

                var startofshift = s.Date;

                //we need to add 24 hrs or cant do a between because all shifts have same time
                var endofshift = s.Date.AddDays(1);

                // The window is half-open (>= start, < end), so a tally stamped exactly at the
                // next day's start counts only for the next day.
                footage = await App.Database.getDatabase()
                            .ExecuteScalarAsync<decimal>("select sum(pipe.CurrentLength) from MoldTally join pipe on MoldTally.PipeId = Pipe.Id and MoldTally.CreatedOn is not null and moldtally.jobcardid =?  where MoldTally.CreatedOn >= ? and MoldTally.CreatedOn < ?", s.JobCardId, startofshift, endofshift);
            }
            catch (Exception)
            {
            }
            return footage;
        }

        /// <summary>
        /// Accepted footage uses StatusCreatedOn for the window, not CreatedOn. The inner join to
        /// StatusOfPipe with Accepted = 1 leaves out tallies that have no status.
        /// </summary>
        public async Task<decimal> GetInboundFootageAcceptedPerShift(string shiftid)
        {
            decimal footage;
            footage = 0;
            try
            {

                var s = await App.Database.getDatabase().FindAsync<Shift>(shiftid);

                var startofshift = s.Date;

                //we need to add 24 hrs or cant do a between because all shifts have same time
                var endofshift = s.Date.AddDays(1);
                footage = await App.Database.getDatabase()
                            .ExecuteScalarAsync<decimal>("select sum(pipe.CurrentLength) from MoldTally join pipe on MoldTally.PipeId = Pipe.Id and moldtally.jobcardid =? join StatusOfPipe sp on sp.Id=MoldTally.StatusOfPipeId  where MoldTally.StatusCreatedOn >= ? and MoldTally.StatusCreatedOn < ? and sp.Accepted = 1", s.JobCardId, startofshift, endofshift);
            }
            catch (Exception)
            {
            }
            return footage;
        }

        /// <summary>
        /// Mirror of the accepted figure with Accepted = 0. Accepted plus rejected can fall short
        /// of inbound footage, because tallies with no status, or with a status set outside the
        /// window, land in neither.
        /// </summary>
        public async Task<decimal> GetInboundFootageRejectedPerShift(string shiftid)
        {
            decimal footage;
            footage = 0;
            try
            {
                var s = await App.Database.getDatabase().FindAsync<Shift>(shiftid);

                var startofshift = s.Date;

                //we need to add 24 hrs or cant do a between because all shifts have same time
                var endofshift = s.Date.AddDays(1);

                footage = await App.Database.getDatabase()
                .ExecuteScalarAsync<decimal>("select sum(pipe.CurrentLength) from MoldTally join pipe on MoldTally.PipeId = Pipe.Id and moldtally.jobcardid =? join StatusOfPipe sp on sp.Id=MoldTally.StatusOfPipeId    where MoldTally.StatusCreatedOn >= ? and MoldTally.StatusCreatedOn < ? and sp.Accepted = 0", s.JobCardId, startofshift, endofshift);
            }
            catch (Exception)
            {
            }
            return footage;
        }


        /// <summary>
        /// Counts the job card's tallies whose StartInjection lies in the day window. Counting
        /// pipe.Id through the inner join leaves out tallies whose pipe row is missing.
        /// </summary>
        public async Task<int> GetMoldingCountPerShift(string shiftid)
        {
            int cnt;
            cnt = 0;
            try
            {
                var s = await App.Database.getDatabase().FindAsync<Shift>(shiftid);

                var startofshift = s.Date;

                //we need to add 24 hrs or cant do a between because all shifts have same time
                var endofshift = s.Date.AddDays(1);

                cnt = await App.Database.getDatabase()
                            .ExecuteScalarAsync<int>("select Count(pipe.Id) from MoldTally join pipe on MoldTally.PipeId = Pipe.Id and moldtally.jobcardid =?  where MoldTally.StartInjection >= ? and MoldTally.StartInjection < ? ", s.JobCardId, startofshift, endofshift);
            }
            catch (Exception)
            {
            }
            return cnt;
           
        }

        /// <summary>
        /// Same StartInjection window as GetMoldingCountPerShift, summing pipe CurrentLength
        /// instead of counting.
        /// </summary>
        public async Task<decimal> GetMoldingFootagePerShift(string shiftid)
        {
            decimal footage;
            footage = 0;
            try
            {
                var s = await App.Database.getDatabase().FindAsync<Shift>(shiftid);

                var startofshift = s.Date;

                //we need to add 24 hrs or cant do a between because all shifts have same time
                var endofshift = s.Date.AddDays(1);

                footage = await App.Database.getDatabase()
                            .ExecuteScalarAsync<decimal>("select sum(pipe.CurrentLength) from MoldTally join pipe on MoldTally.PipeId = Pipe.Id and moldtally.jobcardid =?  where MoldTally.StartInjection >= ? and MoldTally.StartInjection < ? ", s.JobCardId, startofshift, endofshift);
            }
            catch (Exception)
            {
            }
            return footage;
        }

        /// <summary>
        /// Averages MoldSpanSeconds over the job card's tallies whose EndPull falls in the day
        /// window.
        /// </summary>
        public async Task<decimal> GetMoldingSpanAverage(string shiftid)
        {
             
            // Parsing happens outside the try, so a malformed id throws to the caller instead of
            // yielding 0.
            var sid = new Guid(shiftid);
            decimal spanAverage;
            spanAverage = 0;
            try
            {
                var shift = await App.Database.getDatabase().FindAsync<Shift>(shiftid);

                // The DateTimeOffset takes its offset from shift.Date's Kind (the local offset
                // unless it is UTC), and it is compared against EndPull as stored.
                var date = new DateTimeOffset(shift.Date);
                var enddate = new DateTimeOffset(shift.Date.AddDays(1));

                var mtlist = await App.Database.getDatabase().Table<MoldTally>().Where(en => en.JobCardId == shift.JobCardId && en.EndPull >= date && en.EndPull < enddate).ToListAsync();

                // With no tallies in the window the method returns 0, as it does for any failure
                // caught below.
                spanAverage = Convert.ToDecimal(mtlist.Average(en => en.MoldSpanSeconds));

            }
            catch (Exception)
            {
            }
            return spanAverage;

        }

        /// <summary>
        /// Counts the job card's tallies whose OutboundCreatedOn falls in the day window, and
        /// returns 0 on failure.
        /// </summary>
        public async Task<int> GetOutboundCountPerShift(string shiftid)
        {
            int cnt;
            cnt = 0;
            try
            {
                var shift = await App.Database.getDatabase().FindAsync<Shift>(shiftid);

                var date = shift.Date;
                var enddate = shift.Date.AddDays(1);

                cnt = await App.Database.getDatabase()
                            .ExecuteScalarAsync<int>("select count(id) from MoldTally where jobcardid = ? and OutboundCreatedOn is not null and OutboundCreatedOn >= ? and OutboundCreatedOn < ?", shift.JobCardId, date, enddate);
            }
            catch (Exception)
            {
            }
            return cnt;
        }
        
        /// <summary>
        /// Sums pipe CurrentLength for the same outbound window as GetOutboundCountPerShift.
        /// </summary>
        public async Task<decimal> GetOutboundFootagePerShift(string shiftid)
        {
            decimal footage;
            footage = 0;
            try
            {
                var shift = await App.Database.getDatabase().FindAsync<Shift>(shiftid);

                var date = shift.Date;
                var enddate = shift.Date.AddDays(1);

            footage = await App.Database.getDatabase()
                .ExecuteScalarAsync<decimal>("select sum(pipe.CurrentLength) from MoldTally join pipe on MoldTally.PipeId = Pipe.Id and MoldTally.OutboundCreatedOn is not null where MoldTally.jobcardid = ? and OutboundCreatedOn is not null and OutboundCreatedOn >= ? and OutboundCreatedOn < ?", shift.JobCardId, date, enddate);
            }
            catch (Exception)
            {
            }
            return footage;
        }

        /// <summary>
        /// Sums pipe CurrentLength for the job card's tallies whose EndPull falls in the day
        /// window, with no acceptance or status filter.
        /// </summary>
        public async Task<decimal> ActualCoatedFootage(string shiftid)
        {
            decimal footage;
            footage = 0;
            try
            {
                var shift = await App.Database.getDatabase().FindAsync<Shift>(shiftid);

                var date = shift.Date;
                var enddate = shift.Date.AddDays(1);

                footage = await App.Database.getDatabase()
                            .ExecuteScalarAsync<decimal>("select sum(pipe.CurrentLength) from MoldTally join pipe on MoldTally.PipeId = Pipe.Id  where Moldtally.jobcardid = ? AND endpull>=? and endpull<?", shift.JobCardId, date, enddate);
            }
            catch (Exception)
            {
            }
            return footage;
        }

        /// <summary>
        /// Footage of tallies marked IsAccepted = 1 whose OutboundCreatedOn falls in the day
        /// window.
        /// </summary>
        public async Task<decimal> TotalGoodFootage(string shiftid)
        {
            decimal footage;
            footage = 0;
            try
            {
                var shift = await App.Database.getDatabase().FindAsync<Shift>(shiftid);

                var date = shift.Date;
                var enddate = shift.Date.AddDays(1);

                footage = await App.Database.getDatabase()
                            .ExecuteScalarAsync<decimal>("select sum(pipe.CurrentLength) from MoldTally join pipe on MoldTally.PipeId = Pipe.Id and MoldTally.IsAccepted = 1 where Moldtally.jobcardid = ? AND OutboundCreatedOn>=? and OutboundCreatedOn<?", shift.JobCardId, date, enddate);
            }
            catch (Exception)
            {
            }
            return footage;
        }

        /// <summary>
        /// Mirror of TotalGoodFootage with IsAccepted = 0.
        /// </summary>
        public async Task<decimal> RejectedFootage(string shiftid)
        {
            decimal footage;
            footage = 0;
            try
            {
                var shift = await App.Database.getDatabase().FindAsync<Shift>(shiftid);

                var date = shift.Date;
                var enddate = shift.Date.AddDays(1);

                footage = await App.Database.getDatabase()
                            .ExecuteScalarAsync<decimal>("select sum(pipe.CurrentLength) from MoldTally join pipe on MoldTally.PipeId = Pipe.Id and MoldTally.IsAccepted = 0 where Moldtally.jobcardid = ? AND OutboundCreatedOn>=? and OutboundCreatedOn<?", shift.JobCardId, date, enddate);
            }
            catch (Exception)
            {
            }
            return footage;
        }
        /// <summary>
        /// Work-in-progress footage sums every tally of the job card whose IsAccepted is still
        /// null, from any date. The shift is read only to find its job card, so a missing shift
        /// returns 0.
        /// </summary>
        public async Task<decimal> WIPFootage(string shiftid)
        {
            decimal footage;
            footage = 0;
            try
            {
                var shift = await App.Database.getDatabase().FindAsync<Shift>(shiftid);

                var date = shift.Date;
                var enddate = shift.Date.AddDays(1);

                //wip is pipes immaterial of what shift stuff was inducted
                footage = await App.Database.getDatabase()
                 .ExecuteScalarAsync<decimal>("select sum(pipe.CurrentLength) from MoldTally join pipe on MoldTally.PipeId = Pipe.Id and MoldTally.IsAccepted is null where Moldtally.jobcardid = ? ", shift.JobCardId, date, enddate);
            }
            catch (Exception)
            {
            }
            return footage;
        }

        /// <summary>
        /// Counts joined rows with IsAccepted = 0 in the outbound window. count(pipe.CurrentLength)
        /// counts only rows whose CurrentLength is not null.
        /// </summary>
        public async Task<int> RejectJoints(string shiftid)
        {
            int cnt;
            cnt = 0;
            try
            {
                var shift = await App.Database.getDatabase().FindAsync<Shift>(shiftid);

                var date = shift.Date;
                var enddate = shift.Date.AddDays(1);

                cnt = await App.Database.getDatabase()
                .ExecuteScalarAsync<int>("select count(pipe.CurrentLength) from MoldTally join pipe on MoldTally.PipeId = Pipe.Id and MoldTally.IsAccepted = 0 where Moldtally.jobcardid = ? AND OutboundCreatedOn>=? and OutboundCreatedOn<?", shift.JobCardId, date, enddate);
            }
            catch (Exception)
            {
            }
            return cnt;
        }

        /// <summary>
        /// Mirror of RejectJoints with IsAccepted = 1.
        /// </summary>
        public async Task<int> GoodJoints(string shiftid)
        {
            int cnt;
            cnt = 0;
            try
            {
                var shift = await App.Database.getDatabase().FindAsync<Shift>(shiftid);

                var date = shift.Date;
                var enddate = shift.Date.AddDays(1);

                cnt = await App.Database.getDatabase()
                .ExecuteScalarAsync<int>("select count(pipe.CurrentLength) from MoldTally join pipe on MoldTally.PipeId = Pipe.Id and MoldTally.IsAccepted = 1 where Moldtally.jobcardid = ? AND OutboundCreatedOn>=? and OutboundCreatedOn<?", shift.JobCardId, date, enddate);
            }
            catch (Exception)
            {
            }
            return cnt;
        }

        /// <summary>
        /// Tallies of the job card still in progress, meaning the outbound step has not happened or
        /// acceptance is undecided, and either without a pipe status or with an accepted one.
        /// Example: a tally whose status is rejected is left out even if it never went outbound. A
        /// failed query returns an empty list.
        /// </summary>
        public async Task<List<MoldTally>> GetRealWIP(string jobcardid)
        {
            //wip in the entire system
             
            var l = new List<MoldTally>();
            try
            {
                l = await App.Database.getDatabase().QueryAsync<MoldTally>(
                   "select moldtally.* from moldtally left join StatusOfPipe on StatusOfPipe.Id = MoldTally.StatusOfPipeId  where moldtally.jobcardid = ?  and (MoldTally.OutboundCreatedOn is null or MoldTally.IsAccepted is null) and (statusofpipeid is null or statusofpipe.accepted =1)",
                  jobcardid
                );
            }
            catch (Exception)
            {
            }
            return l;
        }

        /// <summary>
        /// Same selection as the one-argument overload, minus tallies of the given shift. ShiftId
        /// &lt;&gt; ? is not true for a NULL ShiftId, so tallies with no shift drop out as well.
        /// </summary>
        public async Task<List<MoldTally>> GetRealWIP(string jobcardid, string ShiftId)
        {

            //wip in the entire system
            var l = new List<MoldTally>();
            try
            {
                l = await App.Database.getDatabase().QueryAsync<MoldTally>(
                    "select moldtally.* from moldtally  left join StatusOfPipe on StatusOfPipe.Id = MoldTally.StatusOfPipeId  where moldtally.jobcardid = ?  and (MoldTally.OutboundCreatedOn is null or MoldTally.IsAccepted is null) and (statusofpipeid is null or statusofpipe.accepted =1) and ShiftId <> ?",
                   jobcardid,
                   ShiftId
                );
            }
            catch (Exception)
            {
            }
            return l;
        }
        
        /// <summary>
        /// Returns the job card's most recent shift dated strictly before the given shift's Date,
        /// or null. Another shift on the same Date is never returned.
        /// </summary>
        public async Task<Shift> GetPrevShift(string jobcardid, Shift shift)
        {
            var JobCardId = new Guid(jobcardid);
            return await App.Database.getDatabase().Table<Shift>().Where(en => en.JobCardId == JobCardId && en.Date < shift.Date).OrderByDescending(en => en.Date).FirstOrDefaultAsync();
        }
        /// <summary>
        /// Returns tallies of the job card that belong to prevShift and have no IsAccepted value,
        /// with no status or outbound filter.
        /// </summary>
        public async Task<List<MoldTally>> GetRealWIP(string jobcardid, string ShiftId, string prevShift)
        {
            var l = new List<MoldTally>();
            
            try
            { 
                l = await App.Database.getDatabase().QueryAsync<MoldTally>(
                    "select moldtally.* from moldtally   where moldtally.jobcardid = ?  and MoldTally.IsAccepted is null and ShiftId = ?",
                   jobcardid,
                   prevShift 
                   
                );
            }
            catch (Exception)
            {
            }
            return l;
        }


        /// <summary>
        /// Tallies of one shift not yet molded whose pipe status is accepted or absent, ordered by
        /// StatusCreatedOn. A failed query returns an empty list.
        /// </summary>
        public async Task<List<MoldTally>> GetMoldablePipes(string shiftid)
        {
            var l = new List<MoldTally>();

            try
            {
                l = await App.Database.getDatabase().QueryAsync<MoldTally>(
                    "select moldtally.* from moldtally left join StatusOfPipe on StatusOfPipe.Id = MoldTally.StatusOfPipeId   where moldtally.shiftid = ? and (StatusOfPipe.Accepted=1 or statusofpipe.id is null) and MoldTally.MoldingCreatedOn is null order by MoldTally.StatusCreatedOn",
                   shiftid
                ) ;
            }
            catch (Exception)
            {
            }
            return l;
        }

        /// <summary>
        /// Sums Qty over the usage rows that point to the receipt, skipping null quantities.
        /// Example: quantities 5, null and 2.5 give 7.5. A malformed id or a query failure gives 0.
        /// </summary>
        public async Task<Decimal> MaterialUsed(string material)
        {
            decimal ret;
            ret = 0;
            try
            {
                var mat = new Guid(material);
                var l = await App.Database.getDatabase().Table<MaterialReceived>().Where(en => en.Id == mat).ToListAsync();
                var l2 = await App.Database.getDatabase().Table<MaterialUsage>().Where(en => en.MaterialReceived == mat).ToListAsync();
                ret = l2.Sum(en => en.Qty) ?? 0;
            }
            catch (Exception)
            {
            }
            return ret;

        }

         
        /// <summary>
        /// Tallies whose Session Guid matches the parsed id.
        /// </summary>
        public async Task<List<MoldTally>> GetMoldPipesPerSession(string session)
        {
            var s = new Guid(session);
            return await App.Database.getDatabase().Table<MoldTally>().Where(en => en.Session == s).ToListAsync();
        }

        /// <summary>
        /// Parses the id and looks the tally up by its Guid key.
        /// </summary>
        public async Task<MoldTally> GetMoldItemAsync(string id)
        {
            var g = new Guid(id);

            return await App.Database.getDatabase().FindAsync<MoldTally>(g);

       
        }

        /// <summary>
        /// Returns the job card's first tally for this pipe whose Stripped flag is null or false. A
        /// pipe whose only tallies are stripped gives null.
        /// </summary>
        public async Task<MoldTally> AlreadyScanned(string jobcardid, string pipeid)
        {
            var guid = new Guid(jobcardid);
            var pid = new Guid(pipeid);
           
                return await App.Database.getDatabase().Table<MoldTally>().FirstOrDefaultAsync(en => en.JobCardId == guid && en.PipeId == pid && (en.Stripped == null || en.Stripped == false));
             
        }


        /// <summary>
        /// Among the shift's tallies with BlastCreatedBy set, returns the one with the latest
        /// BlastCreatedOn, or null when none qualify.
        /// </summary>
        public async Task<MoldTally> GetFirstMold(string shiftid)
        {
            var guid = new Guid(shiftid);
            return await App.Database.getDatabase().Table<MoldTally>().Where(en => en.ShiftId == guid && en.BlastCreatedBy != null)
               .OrderByDescending(en => en.BlastCreatedOn).FirstOrDefaultAsync()
               .ConfigureAwait(false);
             
        }

        /// <summary>
        /// Returns the shift's tally with the latest TempCreatedOn, or null.
        /// </summary>
        public async Task<MoldTally> GetLastMold(string shiftid)
        {
            var guid = new Guid(shiftid);
            return await App.Database.getDatabase().Table<MoldTally>().Where(en => en.ShiftId == guid && en.TempCreatedOn != null)
               .OrderByDescending(en => en.TempCreatedOn).FirstOrDefaultAsync();
        }


        /// <summary>
        /// Returns the shift's tally with the earliest OutboundCreatedOn, or null.
        /// </summary>
        public async Task<MoldTally> GetFirstOutbound(string shiftid)
        {
            var guid = new Guid(shiftid);
            return await App.Database.getDatabase().Table<MoldTally>().Where(en => en.ShiftId == guid && en.OutboundCreatedOn != null)
               .OrderBy(en => en.OutboundCreatedOn).FirstOrDefaultAsync()
               .ConfigureAwait(false);
        }

        /// <summary>
        /// Finds the production summary whose InboundShiftId is this shift, taking the first if
        /// several exist.
        /// </summary>
        public async Task<ProductionSummary> GetProductionSummaryAsync(string shiftid)
        {
            var guid = new Guid(shiftid);

            return await App.Database.getDatabase().Table<ProductionSummary>().FirstOrDefaultAsync(en => en.InboundShiftId == guid);
        }

        /// <summary>
        /// Insert-or-overwrite of a production summary by its primary key.
        /// </summary>
        public async Task<int> AddProductionSummary(ProductionSummary productionSummary)
        {
            return await App.Database.getDatabase().InsertOrReplaceAsync(productionSummary);
        }

        /// <summary>
        /// Upserts by the pair (ProductionCardSummaryId, LaborType) rather than by Id. An existing
        /// row's Id is copied into pl, so InsertOrReplace overwrites that row instead of adding a
        /// second one for the same pair. Example: a stored row with Id A and a new pl with Id B for
        /// the same pair is saved under A. If the lookup throws, pl keeps its own Id.
        /// </summary>
        public async Task<int> ReplaceProductionSummaryLaborUsage(ProductionSummaryLaborUsage pl)
        {
            try
            {
                var p = await App.Database.getDatabase().Table<ProductionSummaryLaborUsage>().FirstOrDefaultAsync(en => en.ProductionCardSummaryId == pl.ProductionCardSummaryId && en.LaborType == pl.LaborType).ConfigureAwait(false);
                if (p != null)
                {
                    pl.Id = p.Id;
                }
            }
            catch (Exception)
            {
            }
            return await App.Database.getDatabase().InsertOrReplaceAsync(pl);
        }

        /// <summary>
        /// Same pair lookup as the upsert, returning the stored row or null.
        /// </summary>
        public async Task<ProductionSummaryLaborUsage> GetProductionSummaryLaborUsage(ProductionSummaryLaborUsage pl)
        {
            return await App.Database.getDatabase().Table<ProductionSummaryLaborUsage>().FirstOrDefaultAsync(en => en.ProductionCardSummaryId == pl.ProductionCardSummaryId && en.LaborType == pl.LaborType).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets each tally's Pipe with one FindAsync per tally, modifying the objects passed in and
        /// returning the same sequence. Pass a materialized collection, because a lazily built
        /// sequence yields fresh objects on its next enumeration, and those carry no Pipe.
        /// </summary>
        public async Task<IEnumerable<MoldTally>> LoadPipeData(IEnumerable<MoldTally> mts)
        {
            foreach(MoldTally mt in mts)
            {
                mt.Pipe = await App.Database.getDatabase().FindAsync<Pipe>(mt.PipeId);
            }
            return mts;
        }
    }
}
