/*
 * Resource amount clamped to zero and a limit, with change notifications.
 */
namespace Jalsato.Service.Susanoo.UserData
{
    public class Orb : ResourceBase<Orb>
    {
    }
}
