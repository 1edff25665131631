/*
 * Lists the states a debug display reports for a PDF; DOWNLOADING is 0 and the default.
 */
using Beltato.PDFContent.View;
using UnityEngine;
using UnityEngine.UI;

namespace Beltato.ABDebug
{
   public enum DebugPdfType
   {
      DOWNLOADING,
      CONVERTING,
      CONVERTION_FAILED,
      GENERATING_THUMBNAILS,
      GENERATING_PAGES,
      DONE
   }
}
