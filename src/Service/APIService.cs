/*
 * Builds and sends REST calls to the cloud API through RestSharp, with a new RestClient per call
 * aimed at Settings.Default.ApiUrl. Each public method picks a route with GetRestRequest, fills
 * URL segments and query parameters, and hands it to ExecuteAsync, which adds the JSON body and
 * the session token and then writes the result code onto LocalSession's current user. Answers are
 * read through Read, which yields null on a transport error or any non-200 status, and most
 * callers turn that null into an empty list or page. ChangeDataCardStatus and AssignUserToProject
 * call EnsureSuccess and throw ApiUserException instead.
 */
using Newtonsoft.Json;
using FenleBex.Dto;
using FenleBex.HandleException;
using FenleBex.Model;
using FenleBex.Properties;
using log4net;
using FenleBex.Util;
using RestSharp;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace FenleBex.Service
{
    /// <summary>
    /// Calls the platform's cloud API for the session user. Like CaptureService, each call records
    /// its outcome in that user's Message and HttpCode, and a failed read gives null or an empty
    /// list; the calls whose callers catch errors throw ApiUserException instead.
    /// </summary>
    public class APIService : IAPIService
    {
        /// <summary>
        /// Used wherever RestSharp sets ErrorException, meaning no HTTP answer arrived at all; it
        /// always goes with code -2.
        /// </summary>
        private const string ERROR_CONNECTION_REFUSE = "Error al conectar con los servicios de la nube, valida tu acceso a internet.";
        private const string ERROR_WRONG_USER_PASS = "Usuario y contraseña requeridos";
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public async Task<LoggedUser> SignInAsync(string email, string password)
        {
            // Empty credentials return code -1 without any request, and the returned user carries
            // no email or password.
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                return new LoggedUser(-1, ERROR_WRONG_USER_PASS);
            }
            var restRequest = GetRestRequest(REQUEST_TYPE.SIGN_IN);
            // This goes through ExecuteAsync, so a user already held in the session also gets its
            // HttpCode and Message overwritten; the LoggedUser built below is a separate object.
            var response = await ExecuteAsync(restRequest, new SignInRequest { Email = email, Password = password }).ConfigureAwait(true);
            LoggedUser loggedUser;
            if (response.ErrorException != null)
            {
                // -2 tells LoginView that no server answered, so it checks the credentials offline.
                loggedUser = new LoggedUser(-2, ERROR_CONNECTION_REFUSE);
            }
            else if (response.StatusCode == HttpStatusCode.OK)
            {
                // GetHashCode on an enum gives its numeric value, so HttpStatusCode.OK becomes
                // 200; the token comes from the answer body's token field.
                loggedUser = new LoggedUser(HttpStatusCode.OK.GetHashCode(), "Validación satisfactoria en FenleBexPlatform")
                {
                    BearerToken = Read<ApiAnswer>(response).Token
                };
            }
            else
            {
                // Example: a 401 answer gives HttpCode 401 and the body's message, or the status
                // description when the body has no message.
                loggedUser = new LoggedUser(response.StatusCode.GetHashCode(), ReadMessage(response));
            }
            loggedUser.Email = email;
            loggedUser.Password = password;
            return loggedUser;
        }

        public async Task<List<string>> GetRolesByUser()
        {
            var response = await ExecuteAsync(GetRestRequest(REQUEST_TYPE.GET_USER_ROLES)).ConfigureAwait(true);
            // A failed call gives an empty role list, never null.
            return Read<List<string>>(response) ?? new List<string>();
        }

        public async Task<List<ProjectDetail>> GetAllAvailableProjectsByUser()
        {
            // Unlike the other calls this await does not resume on the captured context, so the
            // code after it may run on a pool thread.
            var response = await ExecuteAsync(GetRestRequest(REQUEST_TYPE.GET_ALL_AVAILABLE_PROJECTS)).ConfigureAwait(false);
            var projects = Read<List<ProjectDetail>>(response) ?? new List<ProjectDetail>();
            // ProjectStatus is JsonIgnore, so it is set here to mark every listed project as
            // remote.
            projects.ForEach(item => item.ProjectStatus = Constants.PROJECT_STATUS_REMOTE);
            return projects;
        }

        /// <summary>
        /// One page of the project's records that match the filter; the advanced flags of search
        /// that are set go along as query parameters. The totals come from the paging headers.
        /// </summary>
        public async Task<DataCardPage> GetDataCardsByFilterAsync(FilterResource filter, LocalSearch search, int page, int pageSize)
        {
            // The filter is also the POST body; its ProjectId fills the {projectId} segment of the
            // route.
            var restRequest = GetRestRequest(REQUEST_TYPE.GET_DATACARDS_BY_PROJECT_ID_AND_FILTER, filter.ProjectId);
            restRequest.AddQueryParameter("page", page.ToString());
            restRequest.AddQueryParameter("pageSize", pageSize.ToString());
            // Each flag is sent only when it has a value: null leaves the flag off the query, and
            // false is sent as "false".
            if (search != null)
            {
                AddFlag(restRequest, "withImage", search.WithImage);
                AddFlag(restRequest, "withoutImage", search.WithoutImage);
                AddFlag(restRequest, "reviewed", search.Reviewed);
                AddFlag(restRequest, "favorite", search.Favorite);
            }
            var response = await ExecuteAsync(restRequest, filter).ConfigureAwait(true);
            var dataCards = Read<List<ApiDataCardPayload>>(response);
            // A failed call gives an empty page with no cards and every total at 0.
            if (dataCards == null)
            {
                return new DataCardPage();
            }
            // Each total comes from its paging header; a header that is missing or not an integer
            // reads as 0.
            return new DataCardPage
            {
                DataCards = dataCards,
                TotalRecords = GetHeader(response, Constants.HEADER_TOTAL_RECORDS),
                TotalPages = GetHeader(response, Constants.HEADER_TOTAL_PAGES),
                CurrentPage = GetHeader(response, Constants.HEADER_CURRENT_PAGE),
                PageSize = GetHeader(response, Constants.HEADER_PAGE_SIZE),
                TotalWithImage = GetHeader(response, Constants.HEADER_TOTAL_WITH_IMAGE),
                TotalWithoutImage = GetHeader(response, Constants.HEADER_TOTAL_WITHOUT_IMAGE),
                TotalRecordsInProject = GetHeader(response, Constants.HEADER_TOTAL_RECORDS_IN_PROJECT)
            };
        }

        public async Task<ApiDataCardPayload> GetDataCardByIdAsync(string projectId, string dataCardId)
        {
            var response = await ExecuteAsync(GetRestRequest(REQUEST_TYPE.GET_DATACARD_BY_ID, projectId, dataCardId)).ConfigureAwait(true);
            // Null when the call fails or the answer is not 200.
            return Read<ApiDataCardPayload>(response);
        }

        public async Task UploadDataCardAsync(ApiDataCardPayload dataCard)
        {
            // The response is not read here; the outcome shows only in the session user's HttpCode
            // and Message.
            await ExecuteAsync(GetRestRequest(REQUEST_TYPE.UPLOAD_DATACARD, dataCard.ProjectId), dataCard).ConfigureAwait(true);
        }

        public async Task DeleteDataCardImageAsync(string projectId, string dataCardId)
        {
            await ExecuteAsync(GetRestRequest(REQUEST_TYPE.DELETE_DATACARD_IMAGE, projectId, dataCardId)).ConfigureAwait(true);
        }

        public async Task SetReviewDataCardAsync(string projectId, string dataCardId, bool reviewed)
        {
            var restRequest = GetRestRequest(REQUEST_TYPE.SET_REVIEW_DATACARD, projectId, dataCardId);
            // bool.ToString gives "True" or "False", so the value is lower-cased to send true or
            // false.
            restRequest.AddQueryParameter("value", reviewed.ToString().ToLowerInvariant());
            await ExecuteAsync(restRequest).ConfigureAwait(true);
        }

        public async Task SetFavoriteDataCardAsync(string projectId, string dataCardId, bool favorite)
        {
            var restRequest = GetRestRequest(REQUEST_TYPE.SET_FAVORITE_DATACARD, projectId, dataCardId);
            restRequest.AddQueryParameter("value", favorite.ToString().ToLowerInvariant());
            await ExecuteAsync(restRequest).ConfigureAwait(true);
        }

        public async Task ChangeDataCardStatus(TraceStatusListResource traceStatusList)
        {
            var response = await ExecuteAsync(GetRestRequest(REQUEST_TYPE.CHANGE_DATACARD_STATUS), traceStatusList).ConfigureAwait(true);
            // Throws ApiUserException with -2 on a transport error, or with the status number and
            // message on any non-200 answer.
            EnsureSuccess(response);
        }

        public async Task<SearchResult> SearchForUser(string text)
        {
            // The anonymous object serializes to a body of the form {"text": ...}.
            var response = await ExecuteAsync(GetRestRequest(REQUEST_TYPE.POST_SEARCH_FOR_USER), new { text }).ConfigureAwait(true);
            return Read<SearchResult>(response);
        }

        public async Task<ProjectAssignUser> AssignUserToProject(ProjectAssignUser projectAssignUser)
        {
            var response = await ExecuteAsync(GetRestRequest(REQUEST_TYPE.ASSIGN_PROJECT_USER, projectAssignUser.ProjectId), projectAssignUser).ConfigureAwait(true);
            // The body is read only after EnsureSuccess passed, so a non-null result always comes
            // from a 200 answer.
            EnsureSuccess(response);
            return Read<ProjectAssignUser>(response);
        }

        /// <summary>
        /// ROLE_GUEST creates a capture account with the given access type (FOR_OWNER or FOR_ALL);
        /// any other role creates an administrator account.
        /// </summary>
        public async Task<CreateAccountResource> CreateAccountAsync(string email, AllRoles accountType, string accessAllowedType)
        {
            IRestResponse response;
            if (accountType == AllRoles.ROLE_GUEST)
            {
                // The guest body carries only the email and the access type.
                response = await ExecuteAsync(GetRestRequest(REQUEST_TYPE.CREATE_GUEST), new Guest { Email = email, AccessAllowedType = accessAllowedType }).ConfigureAwait(true);
            }
            else
            {
                // AccountType is sent as the enum member's name, for example ROLE_ADMIN.
                response = await ExecuteAsync(GetRestRequest(REQUEST_TYPE.CREATE_USER), new UserInfo { Email = email, AccountType = accountType.ToString() }).ConfigureAwait(true);
            }
            if (response.ErrorException != null)
            {
                // A transport failure gives a failed result with the connection message instead of
                // throwing.
                return new CreateAccountResource { Success = false, Message = ERROR_CONNECTION_REFUSE };
            }
            // The body is parsed as CreateAccountResource even for non-200 answers; only when it
            // deserializes to null (empty content or a JSON null) is a failed result built from
            // the answer's message.
            return JsonConvert.DeserializeObject<CreateAccountResource>(response.Content ?? "") ?? new CreateAccountResource { Success = false, Message = ReadMessage(response) };
        }

        /// <summary>
        /// Sends the request with the session user's token and the body as JSON, and records the
        /// outcome in the session user as CaptureService does.
        /// </summary>
        private async Task<IRestResponse> ExecuteAsync(RestRequest restRequest, object body = null)
        {
            // The session user is read at call time; with no user, no token header goes out and no
            // outcome is recorded.
            LoggedUser loginResponse = LocalSession.GetCurrentUser();
            if (body != null)
            {
                // The body is sent as raw JSON text with content type application/json.
                restRequest.AddParameter("application/json", JsonConvert.SerializeObject(body), ParameterType.RequestBody);
            }
            // The token goes in the header named by Constants.AUTH_TOKEN_NAME and only when the
            // session user has one, so sign-in and guest calls go without it.
            if (loginResponse != null && loginResponse.BearerToken != null)
            {
                restRequest.AddHeader(Constants.AUTH_TOKEN_NAME, loginResponse.BearerToken);
            }
            // Resumes on the captured context, so the lines after it can update objects that a UI
            // thread also reads.
            var response = await GetRestClient().ExecuteTaskAsync(restRequest).ConfigureAwait(continueOnCapturedContext: true);
            if (response.ErrorException != null)
            {
                log.Debug(ERROR_CONNECTION_REFUSE);
            }
            if (loginResponse != null)
            {
                // -2 marks that no HTTP answer came; otherwise the status number, for example 404.
                loginResponse.HttpCode = response.ErrorException != null ? -2 : response.StatusCode.GetHashCode();
                loginResponse.Message = response.StatusCode == HttpStatusCode.OK ? "Validación satisfactoria en FenleBexPlatform" : ERROR_CONNECTION_REFUSE;
            }
            return response;
        }

        private static T Read<T>(IRestResponse response) where T : class
        {
            // Any status but 200, even another 2xx code, reads as null, the same as a transport
            // error.
            if (response.ErrorException != null || response.StatusCode != HttpStatusCode.OK)
            {
                return null;
            }
            return JsonConvert.DeserializeObject<T>(response.Content);
        }

        private static string ReadMessage(IRestResponse response)
        {
            try
            {
                // Falls back to the status description when the body is empty or has no message
                // field.
                return JsonConvert.DeserializeObject<ApiAnswer>(response.Content)?.Message ?? response.StatusDescription;
            }
            catch (JsonException)
            {
                return response.StatusDescription;
            }
        }

        private static void EnsureSuccess(IRestResponse response)
        {
            if (response.ErrorException != null)
            {
                // Code -2 matches the one ExecuteAsync records for a transport error.
                throw new ApiUserException(-2, ERROR_CONNECTION_REFUSE);
            }
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new ApiUserException(response.StatusCode.GetHashCode(), ReadMessage(response));
            }
        }

        private static void AddFlag(RestRequest restRequest, string name, bool? value)
        {
            // Without a value the parameter is left off, so the server sees no flag at all.
            if (value.HasValue)
            {
                restRequest.AddQueryParameter(name, value.Value.ToString().ToLowerInvariant());
            }
        }

        private static int GetHeader(IRestResponse response, string name)
        {
            // Header names are compared ignoring case, and the first match wins.
            var header = response.Headers.FirstOrDefault(item => string.Equals(item.Name, name, System.StringComparison.OrdinalIgnoreCase));
            int value;
            // Example: a value of "37" gives 37, while "abc" or a missing header gives 0.
            return header != null && int.TryParse(header.Value.ToString(), out value) ? value : 0;
        }

        /// <summary>
        /// Maps each request type to its route and HTTP method; the {projectId} and {dataCardId}
        /// placeholders are filled only when the matching argument is non-null.
        /// </summary>
        private RestRequest GetRestRequest(REQUEST_TYPE reqType, string projectId = null, string dataCardId = null)
        {
            RestRequest restRequest = null;
            switch (reqType)
            {
                case REQUEST_TYPE.SIGN_IN:
                    restRequest = new RestRequest("/auth/sign-in", Method.POST);
                    break;
                case REQUEST_TYPE.GET_USER_ROLES:
                    restRequest = new RestRequest("/users/roles", Method.GET);
                    break;
                case REQUEST_TYPE.GET_ALL_AVAILABLE_PROJECTS:
                    restRequest = new RestRequest("/projects/available", Method.GET);
                    break;
                case REQUEST_TYPE.GET_DATACARDS_BY_PROJECT_ID_AND_FILTER:
                    restRequest = new RestRequest("/projects/{projectId}/data-cards/filter", Method.POST);
                    break;
                case REQUEST_TYPE.GET_DATACARD_BY_ID:
                    restRequest = new RestRequest("/projects/{projectId}/data-cards/{dataCardId}", Method.GET);
                    break;
                case REQUEST_TYPE.UPLOAD_DATACARD:
                    restRequest = new RestRequest("/projects/{projectId}/data-cards", Method.POST);
                    break;
                case REQUEST_TYPE.DELETE_DATACARD_IMAGE:
                    restRequest = new RestRequest("/projects/{projectId}/data-cards/{dataCardId}/image", Method.DELETE);
                    break;
                case REQUEST_TYPE.SET_REVIEW_DATACARD:
                    restRequest = new RestRequest("/projects/{projectId}/data-cards/{dataCardId}/reviewed", Method.PUT);
                    break;
                case REQUEST_TYPE.SET_FAVORITE_DATACARD:
                    restRequest = new RestRequest("/projects/{projectId}/data-cards/{dataCardId}/favorite", Method.PUT);
                    break;
                case REQUEST_TYPE.CHANGE_DATACARD_STATUS:
                    restRequest = new RestRequest("/data-cards/trace-status", Method.POST);
                    break;
                case REQUEST_TYPE.POST_SEARCH_FOR_USER:
                    restRequest = new RestRequest("/users/search", Method.POST);
                    break;
                case REQUEST_TYPE.ASSIGN_PROJECT_USER:
                    restRequest = new RestRequest("/projects/{projectId}/users", Method.POST);
                    break;
                case REQUEST_TYPE.CREATE_USER:
                    restRequest = new RestRequest("/accounts/users", Method.POST);
                    break;
                case REQUEST_TYPE.CREATE_GUEST:
                    restRequest = new RestRequest("/accounts/guests", Method.POST);
                    break;
            }
            if (projectId != null)
            {
                restRequest.AddUrlSegment("projectId", projectId);
            }
            if (dataCardId != null)
            {
                restRequest.AddUrlSegment("dataCardId", dataCardId);
            }
            return restRequest;
        }

        private RestClient GetRestClient()
        {
            // Each call gets a fresh client with the configured base URL and the shared timeout
            // from Constants.
            return new RestClient(Settings.Default.ApiUrl)
            {
                Timeout = Constants.BASE_API_CLIENT_TIMEOUT
            };
        }
    }
}
