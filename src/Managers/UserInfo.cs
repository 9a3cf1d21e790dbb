/*
 * Carries one user's account details, mapped from JSON by field name.
 */
using Newtonsoft.Json;
using System.Net.Http;

namespace SelsaVex.Managers
{
    [JsonObject(MemberSerialization.Fields)]
    internal class UserInfo
    {
        public required int id;
        public required bool is_owner;
        public required bool is_admin;
        /// <summary>
        /// Timestamp stays raw text, never parsed here.
        /// </summary>
        public required string created_at;
        public required string email;
        public required string first_name;
    }
}
