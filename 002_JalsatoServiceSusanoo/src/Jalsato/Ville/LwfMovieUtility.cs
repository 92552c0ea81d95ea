using System;
using LWF;

namespace Jalsato.Ville
{
	public static class LwfMovieUtility
	{
		/// <summary>
		/// A per-frame task; returning true ends it.
		/// </summary>
		public delegate bool UpdateAction();

		/// <summary>
		/// Runs pAction on the named movie of pOwner's LWF: at once when it is loaded, else when it
		/// loads.
		/// </summary>
		public static void SetMovieDelegate(LWFObject pOwner, string pMovieName, Action<Movie> pAction)
		{
			pOwner.AddMovieLoadHandler(pMovieName, pAction);
		}
	}
}
