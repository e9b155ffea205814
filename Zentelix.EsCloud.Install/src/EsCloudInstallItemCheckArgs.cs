/*
 * Event data for one check item, defaulting to no error and an empty message.
 */
using System;

namespace Zentelix.EsCloud.Install
{
    public class EsCloudInstallItemCheckArgs:  EventArgs
    {
        public EsCloudInstallItemCheckArgs()
        {
            HasError = false;
            Message = "";
        }
        public bool HasError { get; set; }
        public string Message { get; set; }
    }
    
}
