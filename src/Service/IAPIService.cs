/*
 * Contract for calls to the cloud API, implemented by APIService; every member returns a Task and
 * acts for the user held in LocalSession. The reads give roles, projects, a page of filtered cards
 * or one card, while the writes change a card's content, image, review or favorite mark or trace
 * status, or manage accounts and project membership.
 */
using FenleBex.Dto;
using FenleBex.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FenleBex.Service
{
    /// <summary>
    /// The platform's cloud API, for the signed-in user of LocalSession.
    /// </summary>
    public interface IAPIService
    {
        Task<LoggedUser> SignInAsync(string email, string password);
        Task<List<string>> GetRolesByUser();
        Task<List<ProjectDetail>> GetAllAvailableProjectsByUser();
        Task<DataCardPage> GetDataCardsByFilterAsync(FilterResource filter, LocalSearch search, int page, int pageSize);
        Task<ApiDataCardPayload> GetDataCardByIdAsync(string projectId, string dataCardId);
        Task UploadDataCardAsync(ApiDataCardPayload dataCard);
        Task DeleteDataCardImageAsync(string projectId, string dataCardId);
        Task SetReviewDataCardAsync(string projectId, string dataCardId, bool reviewed);
        Task SetFavoriteDataCardAsync(string projectId, string dataCardId, bool favorite);
        Task ChangeDataCardStatus(TraceStatusListResource traceStatusList);
        Task<SearchResult> SearchForUser(string text);
        Task<ProjectAssignUser> AssignUserToProject(ProjectAssignUser projectAssignUser);
        Task<CreateAccountResource> CreateAccountAsync(string email, AllRoles accountType, string accessAllowedType);
    }
}
