/*
 * Downloads a file as raw bytes through the base connector's request pipeline and reports the
 * result through a typed callback. GetPDFFileBytes locks the shared loading indicator, starts a
 * GET request tagged as PDF, and converts the generic finish event into
 * OnGetPDFFileBytesFinishEventArgs. The caller receives the error kind together with the bytes,
 * which are null whenever the request did not succeed.
 */
using System;
using Beltato.Backend.Internal;
using Beltato.Backend.Request;

namespace Beltato.Backend.Connector
{
    /// <summary>
    /// Carries the request's error kind plus the downloaded bytes; PDFFileBytes is null unless the
    /// error is NONE.
    /// </summary>
    public class OnGetPDFFileBytesFinishEventArgs : OnConnectFinishEventArgs
    {
        public OnGetPDFFileBytesFinishEventArgs(RequestErrorType p_requestError, byte[] p_pdfFileBytes)
        : base(p_requestError)
        {
            this.PDFFileBytes = p_pdfFileBytes;
        }
        public byte[] PDFFileBytes { get; private set; } = null;
    }
    
    public class FileStreamConnector : BaseConnector
    {

        public enum TagType
        {
            PDF
        }
        #region Get User PDF File Bytes
        
        public void GetPDFFileBytes(string p_fileURL,
            EventHandler<OnGetPDFFileBytesFinishEventArgs> p_callbackFinish)
        {
            PersistentStaticCanvas.instance.LockLoadingIndicator();
            // The enum value is cast to int and passed as the request tag; p_fileURL is used as
            // given, and no body is sent.
            StartRequest(BestHTTP.HTTPMethods.Get, RequestProcessType.USER_GET, (int) TagType.PDF, p_fileURL, null,
                (p_source, p_eventArgs) =>
                {
                    byte[] pdfFileBytes = null;
                    // Bytes are read only on success, so any error kind leaves pdfFileBytes null
                    // for the callback.
                    if (p_eventArgs.Error == RequestErrorType.NONE)
                    {
                        pdfFileBytes = p_eventArgs.Response.dataAsBytes;
                    }
                    
                    // The sender is always null, and a null callback is skipped without throwing.
                    p_callbackFinish?.Invoke(null,
                        new OnGetPDFFileBytesFinishEventArgs(p_eventArgs.Error, pdfFileBytes));
                });
        }

        #endregion
    }
}
