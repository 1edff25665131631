/*
 * Carries one string payload, stored from the constructor in a public field.
 */
namespace Beltato.Backend.Request
{
    public class WebRequestException
    {
        public string data;
        public WebRequestException(string p_data)
        {
            data = p_data;
        }
    }
}
