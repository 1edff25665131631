/*
 * Adds no members to DatabaseModel and serves as the shared base of the refreshed table models.
 */
using DBConnectionClasses;

namespace Beltato.Models
{
	using Backend.Connector;
	
	public class RefreshModel : DatabaseModel
	{
		
	}
}
