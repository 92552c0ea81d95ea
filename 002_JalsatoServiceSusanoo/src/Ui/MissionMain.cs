/*
 * A view type whose constructor only passes the movie to ViewBase.
 */
using UnityEngine;
using LWFProxy = LWF.LWF;
namespace Jalsato.Service.Susanoo.Ui
{
	internal class MissionMain:ViewBase
	{
		public MissionMain(LWF.Movie mc, int width, int height, bool isTablet):base(mc)
		{
			return ;
		}
	}
}
