/*
 * Reads and writes card rows, with their stored files (ObjectStorages) and project, in the local
 * SQLite store through Entity Framework. Each method opens its own LocalDBContext and disposes it
 * before returning, so the entities it returns are detached and any passed in are attached to a
 * fresh context. Saving and updating log validation errors and rethrow them, and searching loads
 * all of a project's cards before filtering them in memory.
 */
using FenleBex.Dto;
using FenleBex.Repository;
using FenleBex.Util;
using log4net;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace FenleBex.Service
{
    /// <summary>
    /// The local store's card records. Like the other services, each call opens and disposes
    /// its own LocalDBContext, so the cards it returns are detached.
    /// </summary>
    public class DataCardService : IDataCardService
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public async Task<DataCard> GetDataCardFromId(string cardId)
        {
            using (var context = new LocalDBContext())
            {
                // Both navigations are included so they are filled once the context is gone; the
                // result is null when no card has this CardId.
                return await context.DataCards.Include(dc => dc.ObjectStorages).Include(dc => dc.Project)
                    .FirstOrDefaultAsync(dc => dc.CardId == cardId).ConfigureAwait(true);
            }
        }

        public async Task SaveDataCard(DataCard dataCard, Project project, ObjectStorage storage)
        {
            try
            {
                using (var context = new LocalDBContext())
                {
                    // The project is looked up by key in this context, so the new card links to
                    // the stored row rather than adding the passed project again.
                    dataCard.Project = context.Projects.Find(project.Id);
                    context.DataCards.Add(dataCard);
                    if (storage != null)
                    {
                        // Linking the storage to the new card lets both rows be inserted in one
                        // SaveChanges.
                        storage.DataCard = dataCard;
                        context.ObjectStorages.Add(storage);
                    }
                    await context.SaveChangesAsync().ConfigureAwait(true);
                }
            }
            catch (DbEntityValidationException dbEx)
            {
                // Logs each validation error, then rethrows the same exception.
                log.Error(Utilities.PrintDbEntityValidation(dbEx));
                throw;
            }
        }

        /// <summary>
        /// Writes the card's fields and checksum; a given storage replaces the card's
        /// PRIMARY_IMAGE row.
        /// </summary>
        public async Task UpdateDataCard(DataCard dataCard, ObjectStorage storage)
        {
            try
            {
                using (var context = new LocalDBContext())
                {
                    // First throws InvalidOperationException when no stored card has this Id.
                    var stored = context.DataCards.Include(dc => dc.ObjectStorages).First(dc => dc.Id == dataCard.Id);
                    // Only Data, Checksum and Updated are copied; any other change on the passed
                    // card is not written.
                    stored.Data = dataCard.Data;
                    stored.Checksum = dataCard.Checksum;
                    stored.Updated = dataCard.Updated;
                    if (storage != null)
                    {
                        // ToList copies the old PRIMARY_IMAGE rows first, because removing them
                        // changes the collection being enumerated; rows of other file types stay.
                        context.ObjectStorages.RemoveRange(stored.ObjectStorages.Where(os => os.FileType == Constants.PRIMARY_IMAGE).ToList());
                        storage.DataCard = stored;
                        context.ObjectStorages.Add(storage);
                    }
                    await context.SaveChangesAsync().ConfigureAwait(true);
                }
            }
            catch (DbEntityValidationException dbEx)
            {
                log.Error(Utilities.PrintDbEntityValidation(dbEx));
                throw;
            }
        }

        /// <summary>
        /// The project's cards whose field values contain the search text (ignoring case), in
        /// every field or only in search.LabelId, and with or without a photo when asked.
        /// </summary>
        public async Task<List<DataCard>> SearchDataCards(string projectId, LocalSearch search)
        {
            List<DataCard> cards;
            using (var context = new LocalDBContext())
            {
                // The field values sit in the serialized Data text, so the project's cards are
                // loaded whole, ordered by Id, and filtered in memory.
                cards = await context.DataCards.Include(dc => dc.ObjectStorages)
                    .Where(dc => dc.Project.ProjectId == projectId).OrderBy(dc => dc.Id).ToListAsync().ConfigureAwait(true);
            }
            return cards.FindAll(dc =>
            {
                bool hasImage = dc.ObjectStorages.Any(os => os.FileType == Constants.PRIMARY_IMAGE);
                // WithImage true keeps only cards with a PRIMARY_IMAGE row and WithoutImage true
                // only cards without one; null or false applies no image filter, and both true
                // matches nothing.
                if ((search.WithImage == true && !hasImage) || (search.WithoutImage == true && hasImage))
                {
                    return false;
                }
                // Empty or null search text keeps every card that passed the image filter.
                if (string.IsNullOrEmpty(search.SearchText))
                {
                    return true;
                }
                var fields = dc.Data == null ? new List<DataItem>() : Utilities.DeserializeDataItemList(dc.Data);
                // Example: text "ann" with LabelId null matches a card where any field holds
                // "Joanna"; with a LabelId, only fields of that label are checked.
                return fields.Any(item => (search.LabelId == null || item.LabelId == search.LabelId)
                    && item.Text != null && item.Text.Contains(search.SearchText, StringComparison.OrdinalIgnoreCase));
            });
        }
    }
}
