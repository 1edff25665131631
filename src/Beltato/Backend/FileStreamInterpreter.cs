/*
 * Forwards a PDF URL request to the file stream connector and passes the caller's callback through
 * unchanged.
 */
using System;
using Beltato.Backend.Connector;

namespace Beltato.Backend
{
    public class FileStreamInterpreter
    {
        public void GetPDFFileBytes(string p_fileURL, EventHandler<OnGetPDFFileBytesFinishEventArgs> p_callbackFinish)
        {
            ConnectorManager.Beltato.fileStreamConnector.GetPDFFileBytes(p_fileURL, p_callbackFinish);
        }
    }
}
