/*
 * Factory that returns a new ITweenService from each call to Create.
 */
using Albeza.TweenService;

namespace Beltato.Optimization.Render
{
    public interface ITweenServiceFactory
    {
        ITweenService Create();
    }
}
