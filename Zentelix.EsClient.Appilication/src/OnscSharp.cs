/*
 * Builds ONS client settings from the static credentials, client ids, topic and log path. It then
 * asks the ONS factory singleton for a push consumer using those settings.
 */
namespace Zentelix.EsClient.Appilication
{
    class OnscSharp
    {
        public static string Ons_Topic = "esc_rtask";
        static string Ons_ProducerID = "PID_rtaks";

        static string Ons_AccessKey = "YOUR_ACCESS_KEY";
        static string Ons_SecretKey = "YOUR_SECRET_KEY";
        static string Ons_ConsumerId = "CID_rtask";
        /// <summary>
        /// Builds a fresh property object on each call, so a change to any static field shows up in
        /// every consumer created afterwards.
        /// </summary>
        static ons.ONSFactoryProperty getFactoryProperty()
        {
            ons.ONSFactoryProperty factoryInfo = new ons.ONSFactoryProperty();
            factoryInfo.setFactoryProperty(ons.ONSFactoryProperty.AccessKey, Ons_AccessKey);
            factoryInfo.setFactoryProperty(ons.ONSFactoryProperty.SecretKey, Ons_SecretKey);
            factoryInfo.setFactoryProperty(ons.ONSFactoryProperty.ConsumerId, Ons_ConsumerId);
            factoryInfo.setFactoryProperty(ons.ONSFactoryProperty.ProducerId, Ons_ProducerID);
            factoryInfo.setFactoryProperty(ons.ONSFactoryProperty.PublishTopics, Ons_Topic);
            factoryInfo.setFactoryProperty(ons.ONSFactoryProperty.LogPath, PathUtils.LogPath);
            // Every consumer built from these properties uses the broadcasting message model.
            factoryInfo.setFactoryProperty(ons.ONSFactoryProperty.MessageModel, ons.ONSFactoryProperty.BROADCASTING);
            return factoryInfo;
        }

        /// <summary>
        /// Returns the consumer as the factory creates it; subscribing and starting it are left to
        /// the caller.
        /// </summary>
        public static ons.PushConsumer CreatePushConsumer()
        {
        var    pushConsumer = ons.ONSFactory.getInstance().createPushConsumer(getFactoryProperty());
            return pushConsumer;
        }
      }
}
