using FenleBex.Dto;
using System.Threading.Tasks;

namespace FenleBex.Service
{
    /// <summary>
    /// Each member names one kind of request sent to the capture service.
    /// </summary>
    public enum CAPTURE_REQUEST_TYPE { POST_CREATE_INVITATION, POST_DATA_CARDS_STATUS }

    public interface ICaptureService
    {
        Task<SelfCaptureList> CreateInvitationAsync(SelfCaptureList selfCaptureList);
        Task<SelfCaptureStatusList> GetStatusFromDataCards(SelfCaptureStatusList selfCaptureStatusList);
    }
}
