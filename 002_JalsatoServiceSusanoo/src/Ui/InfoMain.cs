/*
 * Hands the given LWF movie to ViewBase and adds nothing more.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
    internal class InfoMain : ViewBase
    {
        public InfoMain(Movie mc, int width, int height, bool isTablet) : base(mc)
        {
        }
    }

}
