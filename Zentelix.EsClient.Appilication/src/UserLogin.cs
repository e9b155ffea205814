/*
 * Data holder for a user's identity and login credentials. ServiceCode is virtual, so a subclass
 * can override it.
 */
using Zentelix.Common;

namespace Zentelix.EsClient.Appilication
{
    public class UserLogin
    {
        public string UserId { get; set; }

        public string UserName { get; set; }

        public string UserAccount { get; set; }

        public string UserPassword { get; set; }

        public virtual string ServiceCode { get; set; }
    }
}
