/*
 * Cash collection of the payments module: the collection itself and its receipts.
 */
using Garvifen.BusinessObjects.Encashment;

namespace Interfaces.Modules
{
    public interface IEncashmentManager
    {
        EncashResult PerformRemoteEncash(int userId);
        /// <summary>
        /// When printEncashmentCheck is left out, it is true.
        /// </summary>
        EncashResult PerformEncash(int userId, string userName, string userLogin, bool encashWithoutCassette, bool printEncashmentCheck = true);
        string GetEncashCheckForEmail(long cassetteId, int userId, string userName, string userLogin);
        bool PrintEncashCheck(int userId, string userName, string userLogin);
        /// <summary>
        /// Unlike the overload above, this one names the cassette explicitly.
        /// </summary>
        bool PrintEncashCheck(int userId, string userName, string userLogin, long cassetteId);
    }
}
