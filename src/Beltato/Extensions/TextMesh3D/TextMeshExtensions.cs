/*
 * Wraps text onto two lines for a TextMesh or a plain string. Both extension methods pass the work
 * to FormatText, and the TextMesh overload assigns the result to the mesh.
 */
using UnityEngine;

namespace Beltato.Extensions.TextMesh3D {

    public static class TextMeshExtensions {
        public static void WrapText(this TextMesh p_textMesh, string p_text, int p_maxLineCharacters) {
            p_textMesh.text = FormatText(p_text, p_maxLineCharacters);
        }

        public static string WrapText(this string p_text, int p_maxLineCharacters) {
            return FormatText(p_text, p_maxLineCharacters);
        }

        public static string FormatText(string p_text, int p_maxLineCharacters) {

            if (p_text.Length > p_maxLineCharacters) {
                p_text = p_text.Replace('\n', ' ');
                // For "hello big world" with a limit of 10, the first 10 characters "hello big "
                // end in a space at index 9, so the break goes after it. With no space in that
                // span, the break lands at index 0.
                int index = p_text.Substring(0, p_maxLineCharacters).LastIndexOf(' ');
                return p_text.Insert(index + 1, "\n");
            }
            return p_text;
        }
    }
}
