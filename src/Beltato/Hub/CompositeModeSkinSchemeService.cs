/*
 * Applies a mode to several skin scheme services by calling each one in the order given to the
 * constructor. With no services given, Apply does nothing.
 */
namespace Beltato.Hub
{
    public class CompositeModeSkinSchemeService : IModeSkinSchemeService
    {

        private readonly IModeSkinSchemeService[] _skinSchemeServices;

        public CompositeModeSkinSchemeService(params IModeSkinSchemeService[] p_skinSchemeServices)
        {
            _skinSchemeServices = p_skinSchemeServices;
        }

        public void Apply(ModeType p_mode)
        {
            for (int i = 0; i < _skinSchemeServices.Length; i++)
            {
                _skinSchemeServices[i].Apply(p_mode);
            }
        }
    }
}
