/*
 * Carries one upload: the products and server it concerns, when the data was collected, and the
 * content as a string.
 */
using System;
using System.Collections.ObjectModel;

namespace Zentelix.EsClient.Appilication
{
    public class UploadData
    {
        public Collection<Product> Products { get; set; }

        public String ServerName { get; set; }

        public DateTime CollectedTime { get; set; }

        public string DataContent { get; set; }
    }
}
