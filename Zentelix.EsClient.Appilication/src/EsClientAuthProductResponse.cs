/*
 * Extends ResponseBase with a settable collection of product code strings.
 */
namespace Zentelix.EsClient.Appilication
{
    using System.Collections.ObjectModel;
    using System.Xml.Serialization;

    public class EsClientAuthProductResponse : ResponseBase
    {
        public Collection<string> ProductCodes { get; set; }
    }
}
