/*
 * Opens a PDF page in learn mode. Initialize prepares the content view once, and Activate sets the
 * learn-mode background and builds fresh controllers around the serialized views. Deactivate shuts
 * both controllers down.
 */
using UnityEngine;
using Beltato.PDFContent.View;
using Beltato.PDFContent.Controller;
using Beltato.PDFContent.Model;
using System;

namespace Beltato
{
	public class PDFContentManager : MonoBehaviour
    {
        [SerializeField]
        private PDFView _pdfContentView;
        [SerializeField]
        private PDFBottomPanelView _pdfBottomView;

        private PDFController _pdfController;
        private PDFBottomPanelController _pdfBottomController;

        public void Initialize()
        {
            _pdfContentView.Initialize();
        }

        public void Activate(string p_contentTitle, string p_pdfFileName, Action p_callbackOnFinish)
        {
            CameraManager.instance.SetBackgroundColorByMode(ModeType.LEARN, true);
            // The bottom panel controller is built first because the PDF controller takes it as a
            // dependency; p_callbackOnFinish goes to the bottom panel.
            _pdfBottomController = new PDFBottomPanelController(_pdfBottomView, p_callbackOnFinish);
            _pdfBottomController.Activate();
            _pdfController = new PDFController(_pdfContentView, new PDFModel(p_contentTitle, p_pdfFileName), _pdfBottomController);
            _pdfController.Activate();
        }

        public void Deactivate()
        {
            // Both controllers are created only in Activate, so Deactivate must follow an Activate
            // call.
            _pdfController.Deactivate();
            _pdfBottomController.Deactivate();
        }
    }
}
