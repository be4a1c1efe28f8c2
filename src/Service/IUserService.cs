/*
 * Contract for getting the current user, saving one, and checking credentials.
 */
using FenleBex.Repository;

namespace FenleBex.Service
{
    public interface IUserService
    {
        User GetCurrentUser();
        User Save(string email, string password);
        bool UserExists(string email, string password);
    }
}
