using Zentelix.EsClient.Appilication;

namespace Zentelix.EsClient.Management
{
    /// <summary>
    /// The cloud routes this tool calls. The addresses are built on EsCloudUrlUtils.EsCloudApi each
    /// time they are read, so a changed esCloudUrl.cfg takes effect at once.
    /// </summary>
    static class EsClientManagementRequestConst
    {
        /// <summary>Customer login; {0} customer code, {1} account, {2} Base64 password.</summary>
        public static string EsCloudCustomerLoginUrl { get { return EsCloudUrlUtils.EsCloudApi + "/user/login"; } }
        public const string EsCloudCustomerLoginData = "customerCode={0}&account={1}&password={2}";

        /// <summary>Staff login for "zentelix\" accounts; {0} account, {1} password.</summary>
        public static string EsCloudCustomerServiceLoginUrl { get { return EsCloudUrlUtils.EsCloudApi + "/staff/login"; } }
        public const string EsCloudCustomerServiceLoginData = "itCode={0}&password={1}";

        /// <summary>Customer of a service code; {0} service code.</summary>
        public static string EsClientGetCustomerIdUrl { get { return EsCloudUrlUtils.EsCloudApi + "/customer/validate"; } }
        public const string EsClientGetCustomerIdData = "serviceCode={0}";

        /// <summary>Machines registered under a customer; {0} EsCloudApi, {1} customer id.</summary>
        public const string CurrentRegisterInfoGetUrl = "{0}/customer/{1}/registers";

        /// <summary>Activation; {0} customer id, {1} access token.</summary>
        public static string EsClientActivateUrl { get { return EsCloudUrlUtils.EsCloudApi + "/customer/{0}/activate?token={1}"; } }
        public const string EsClientActivateParamData = "serviceCode={0}&registerCode={1}&actived={2}&agreeToUxImproving={3}&agreeToE10Examination={4}&agreeToTMS={5}&settingCenterAddress={6}&language={7}&placementPoint={8}";

        /// <summary>Placement point; {0} customer id; data {0} service code, {1} register code, {2} placement point.</summary>
        public static string EsClientSavePlacementPointUrl { get { return EsCloudUrlUtils.EsCloudApi + "/customer/{0}/placementpoint"; } }
        public const string EsClientSavePlacementPointData = "serviceCode={0}&registerCode={1}&placementPoint={2}";

        /// <summary>Products and roles (JSON body); {0} customer id, {1} register code, {2} current register code, {3} device id.</summary>
        public static string EsClientSaveProductCodeServicerRoleUrl { get { return EsCloudUrlUtils.EsCloudApi + "/EsClientConfig/ProductCodeServerRole?customerId={0}&registerCode={1}&oriRegesterCode={2}&deviceId={3}"; } }

        /// <summary>Products the customer may use; {0} customer id, {1} service code.</summary>
        public static string EsClientEnableProductGetUrl { get { return EsCloudUrlUtils.EsCloudApi + "/EsClientConfig/EnableProducts?customerId={0}&serviceCode={1}"; } }

        /// <summary>Client config (JSON body); {0} customer id, {1} register code, {2} device id.</summary>
        public static string EsClientConfigUpdateUrl { get { return EsCloudUrlUtils.EsCloudApi + "/EsClientConfig/{2}?customerId={0}&regesterCode={1}"; } }
    }
}
