/*
 * A resource amount clamped between zero and a limit, with change events.
 */
namespace Jalsato.Service.Susanoo.UserData
{
    public class Crystal : ResourceBase<Crystal>
    {
    }
}
