/*
 * WCF contract for a cloud user account. It covers registration with credentials, a remark, a
 * contact email and three agreement flags. It also covers querying, password change, updating the
 * agreement flags, and registration and activation checks. Each operation returns an EsResult.
 */
using System.ServiceModel;

namespace Zentelix.EsClient.Appilication
{
    [ServiceContract]
    public interface IEsCloudUserService
    {
        [OperationContract]
        EsResult Register(string username, string password, string remark, bool AgreeToUxImproving, bool agreeToE10Examination, bool agreeToTMS, string contractEmail);

        [OperationContract]
        EsResult Query();

        [OperationContract]
        EsResult UpdatePassword(string password);

        [OperationContract]
        EsResult UpdateCustomerAgreementState(bool agreeToUxImproving, bool agreeToE10Examination, bool agreeToTMS);

        [OperationContract]
        EsResult CheckRegistered();

        [OperationContract]
        EsResult CheckActived();

        [OperationContract]
        EsResult Active(bool isActivated, bool isAgreeToUxImproving, bool isAgreeToE10Examination, bool agreeToTMS);
    }
}
