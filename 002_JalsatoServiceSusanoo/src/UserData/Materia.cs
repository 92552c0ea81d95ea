/*
 * Resource amount kept between zero and a limit, reporting changes through events.
 */
namespace Jalsato.Service.Susanoo.UserData
{
    public class Materia : ResourceBase<Materia>
    {
    }
}
