/*
 * Wraps its movie in a ViewBase and ignores the width, height and tablet arguments its constructor
 * receives.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    internal class RankingMainTemp : ViewBase
    {
        public RankingMainTemp(LWF.Movie mc,
                               int       width,
                               int       height,
                               bool      isTablet
        )
            : base(mc)
        {
        }
    }
}
