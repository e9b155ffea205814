namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// Uploads what plugins collected to the cloud.
    /// </summary>
    public interface IDataUploadService
    {
        void Restart();

        /// <summary>Uploads the waiting files of the send folder.</summary>
        void RequestUpload();

        /// <summary>Posts data to the cloud's data interface at once.</summary>
        void RequestDerictUpload(string dataInterface, string data, out string responseData);

        /// <summary>Posts a plugin's data to the given api at once.</summary>
        void RequestDerictUpload(string api, string typeKey, string data, int timeout, out string responseData);
    }
}
