/*
 * Upper-cases input and swaps spaces for underscores: "net value" gives "NET_VALUE".
 */
namespace Beltato.Static
{
    using UnityEngine;

    public class SecurityUtils : MonoBehaviour
    {
        public static string SnakeCaseAllCaps(string p_input)
        {
            return p_input.ToUpper().Replace(' ', '_');
        }
    }
}
