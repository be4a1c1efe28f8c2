/*
 * Sends self-capture requests to the cloud capture service over REST and returns their results as
 * deserialized lists. Both public methods follow the same path: they read the current user from
 * LocalSession, build a client from the configured capture URL, pick a POST request by request
 * type, attach the user's bearer token, and await the response. The outcome is reported in two
 * places: the returned list, and the Message and HttpCode written onto that session user object.
 * On a transport failure or any non-OK status, a freshly constructed list is returned instead of
 * the deserialized one.
 */
using Newtonsoft.Json;
using FenleBex.Dto;
using log4net;
using FenleBex.Util;
using RestSharp;
using System.Net;
using System.Threading.Tasks;

namespace FenleBex.Service
{
    public class CaptureService : ICaptureService
    {
        private const string ERROR_CONNECTION_REFUSE = "Error al conectar con los servicios de la nube, valida tu acceso a internet.";
        private const string ERROR_WRONG_USER_PASS = "Usuario y contraseña requeridos";
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Posts the serialized list to the invitation endpoint. It assumes LocalSession has a
        /// current user, because that user's token and fields are used without a check.
        /// </summary>
        public async Task<SelfCaptureList> CreateInvitationAsync(SelfCaptureList selfCaptureList)
        {
            LoggedUser loginResponse = LocalSession.GetCurrentUser();
            var client = GetRestClient();
            var restRequest = GetRestRequest(CAPTURE_REQUEST_TYPE.POST_CREATE_INVITATION);
            restRequest.RequestFormat = DataFormat.Json;
            restRequest.AddJsonBody(JsonConvert.SerializeObject(selfCaptureList));
            restRequest.AddHeader("Authorization", loginResponse.BearerToken);
            restRequest.AddHeader("Content-Type", "application/json");
            var dataCards = new SelfCaptureList();
            var response = await client.ExecuteTaskAsync(restRequest).ConfigureAwait(continueOnCapturedContext: true);
            // ErrorException is set when no usable response arrived. The value -2 marks this case
            // apart from any real HTTP status code.
            if (response.ErrorException != null)
            {
                log.Debug(ERROR_CONNECTION_REFUSE);
                loginResponse.Message = ERROR_CONNECTION_REFUSE;
                loginResponse.HttpCode = -2;
                // Awaiting Task.FromResult simply yields dataCards, so the caller gets the new
                // list created above.
                return await Task.FromResult<SelfCaptureList>(dataCards).ConfigureAwait(continueOnCapturedContext: true);
            }

            HttpStatusCode statusCode = response.StatusCode;

            if (statusCode == HttpStatusCode.OK)
            {
                loginResponse.Message = "Validación satisfactoria en FenleBexPlatform";
                // GetHashCode on an enum returns its underlying integer, so HttpStatusCode.OK
                // stores 200.
                loginResponse.HttpCode = HttpStatusCode.OK.GetHashCode();
                return Utilities.DeserializeSelfCaptureList(response.Content);
            }

            loginResponse.Message = ERROR_CONNECTION_REFUSE;
            // Any other status is stored as its number, for example 401 for Unauthorized, while
            // the message stays the connection error text.
            loginResponse.HttpCode = statusCode.GetHashCode();
            return await Task.FromResult<SelfCaptureList>(dataCards).ConfigureAwait(continueOnCapturedContext: true);
        }

        /// <summary>
        /// Follows the same flow and result reporting as CreateInvitationAsync, but posts to the
        /// card status endpoint and deserializes a status list.
        /// </summary>
        public async Task<SelfCaptureStatusList> GetStatusFromDataCards(SelfCaptureStatusList selfCaptureStatusList)
        {
            LoggedUser loginResponse = LocalSession.GetCurrentUser();
            var client = GetRestClient();
            var restRequest = GetRestRequest(CAPTURE_REQUEST_TYPE.POST_DATA_CARDS_STATUS);
            restRequest.RequestFormat = DataFormat.Json;
            restRequest.AddJsonBody(JsonConvert.SerializeObject(selfCaptureStatusList));
            restRequest.AddHeader("Authorization", loginResponse.BearerToken);
            restRequest.AddHeader("Content-Type", "application/json");
            var dataCards = new SelfCaptureStatusList();
            var response = await client.ExecuteTaskAsync(restRequest).ConfigureAwait(continueOnCapturedContext: true);
            if (response.ErrorException != null)
            {
                log.Debug(ERROR_CONNECTION_REFUSE);
                loginResponse.Message = ERROR_CONNECTION_REFUSE;
                loginResponse.HttpCode = -2;
                return await Task.FromResult<SelfCaptureStatusList>(dataCards).ConfigureAwait(continueOnCapturedContext: true);
            }

            HttpStatusCode statusCode = response.StatusCode;

            if (statusCode == HttpStatusCode.OK)
            {
                loginResponse.Message = "Validación satisfactoria en FenleBexPlatform";
                loginResponse.HttpCode = HttpStatusCode.OK.GetHashCode();
                return Utilities.DeserializeSelfCaptureStatusList(response.Content);
            }

            loginResponse.Message = ERROR_CONNECTION_REFUSE;
            loginResponse.HttpCode = statusCode.GetHashCode();
            return await Task.FromResult<SelfCaptureStatusList>(dataCards).ConfigureAwait(continueOnCapturedContext: true);
        }

        /// <summary>
        /// Maps a request type to its relative path, always with POST. A type missing from the
        /// switch leaves restRequest null, so callers would get null back.
        /// </summary>
        private RestRequest GetRestRequest(CAPTURE_REQUEST_TYPE reqType, string projectId = null, string dataCardId = null)
        {
            RestRequest restRequest = null;
            switch (reqType)
            {
                case CAPTURE_REQUEST_TYPE.POST_CREATE_INVITATION:
                    restRequest = new RestRequest("/self-capture", Method.POST);
                    break;

                case CAPTURE_REQUEST_TYPE.POST_DATA_CARDS_STATUS:
                    restRequest = new RestRequest("/self-capture/cards/status", Method.POST);
                    break;
            }
            return restRequest;
        }

        /// <summary>
        /// Builds a new client on every call, using the base URL from application settings and the
        /// shared capture timeout constant.
        /// </summary>
        private RestClient GetRestClient()
        {
            return new RestClient(Properties.Settings.Default.CaptureUrl)
            {
                Timeout = Constants.BASE_CAPTURE_CLIENT_TIMEOUT
            };
        }
    }
}
