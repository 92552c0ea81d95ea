/*
 * Hands the given LWF movie to ViewBase and adds no behavior of its own.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
    // フレンドのメイン(情報ボタンとフレンド管理のボタン)
    internal class FriendMain : ViewBase
    {
        public FriendMain(Movie mc, int width, int height, bool isTablet) : base(mc)
        {

        }
    }
}
