/*
 * Reuses LobbyChatGetBase unchanged; only the class name, and therefore the endpoint, differs.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class LobbyChatNewGet : LobbyChatGetBase
    {
    }
}
