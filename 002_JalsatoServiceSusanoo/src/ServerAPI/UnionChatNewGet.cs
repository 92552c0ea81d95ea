/*
 * Reuses the base chat fetch request and response unchanged under its own command type.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class UnionChatNewGet : UnionChatGetBase
	{

	}
}
