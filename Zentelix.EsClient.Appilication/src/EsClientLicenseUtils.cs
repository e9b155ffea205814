/*
 * Declares a public class in the application namespace that holds no members.
 */
using Zentelix.Mars.AutoUpdate.CoreCommons;
using Zentelix.Mars.Common;
using Zentelix.Mars.Common.Logging;
using Zentelix.Mars.Common.Security.Cryptography;
using Newtonsoft.Json;

namespace Zentelix.EsClient.Appilication
{
    public class EsClientLicenseUtils
    {
    }
}
