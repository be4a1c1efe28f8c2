/*
 * Contract for local card records: load one by CardId, insert or update with an optional image
 * row, and search a project's cards.
 */
using FenleBex.Dto;
using FenleBex.Repository;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FenleBex.Service
{
    public interface IDataCardService
    {
        Task<DataCard> GetDataCardFromId(string cardId);
        Task SaveDataCard(DataCard dataCard, Project project, ObjectStorage storage);
        Task UpdateDataCard(DataCard dataCard, ObjectStorage storage);
        Task<List<DataCard>> SearchDataCards(string projectId, LocalSearch search);
    }
}
