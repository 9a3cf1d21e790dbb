/*
 * Wraps a user record under the data key; null if absent.
 */
using Newtonsoft.Json;
using System.Net.Http;

namespace SelsaVex.Managers
{
    [JsonObject(MemberSerialization.Fields)]
    internal class UserInfoResponse
    {
        public UserInfo? data;
    }
}
