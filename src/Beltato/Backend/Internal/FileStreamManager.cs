/*
 * Passes a PDF byte request for a file URL to BeltatoModel.FileStream; the model decides when
 * p_callbackFinish runs.
 */
using System;
using Beltato.Backend.Connector;

namespace Beltato.Backend.Internal
{
    public class FileStreamManager
    {
        #region Data Connectivity

        public void GetPDFFileBytes(string p_fileURL, EventHandler<OnGetPDFFileBytesFinishEventArgs> p_callbackFinish)
        {
            BeltatoModel.FileStream.GetPDFFileBytes(p_fileURL, p_callbackFinish);
        }

        #endregion
    }
}
