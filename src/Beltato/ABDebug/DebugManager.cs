/*
 * Holds a PDFDebug panel and, on each OnGUI pass, forwards to its Update so the panel draws
 * itself; nothing is drawn until Initialize has created the panel.
 */
namespace Beltato.ABDebug
{
    using UnityEngine;
    internal class DebugManager : MonoBehaviour
    {
        private static DebugManager _instance;

        public PDFDebug pdfDebug { get; private set; }

        public static DebugManager instance
        {
            get
            {
                return null;
            }
        }

        private void Initialize()
        {
            pdfDebug = new PDFDebug();
        }

        private void OnGUI()
        {
            if (pdfDebug != null)
            {
                pdfDebug.Update();
            }
        }
    }
}
