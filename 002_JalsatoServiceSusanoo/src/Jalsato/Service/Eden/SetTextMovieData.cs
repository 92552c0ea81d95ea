using System;
using System.Reflection;
using LWF;

namespace Jalsato.Service.Eden
{
	/// <summary>
	/// Copies fields of a presentation model into a view: a frame movie goes to the label held by
	/// the field, a text gets the field's string. Empty or missing values are skipped.
	/// </summary>
	public class SetTextMovieData<T> where T : class
	{
		private LwfIntegration mOwner;
		private T mModel;

		public SetTextMovieData(LwfIntegration pOwner, Func<bool, T> pGetModel)
		{
			mOwner = pOwner;
			mModel = pGetModel(false);
		}

		public void SetFrame(string pMovieName, string pField)
		{
			string label = value(pField);
			Movie movie = search(pMovieName);
			if (movie != null && !string.IsNullOrEmpty(label)) {
				movie.GotoAndStop(label);
			}
		}

		public void SetText(string pTextName, string pField, string pMovieName)
		{
			string text = value(pField);
			Movie movie = search(pMovieName);
			if (movie != null && text != null) {
				movie.SetText(pTextName, text);
			}
		}

		private Movie search(string pMovieName)
		{
			if (mOwner.lwf == null || mOwner.lwf.rootMovie == null) {
				return null;
			}
			return mOwner.lwf.rootMovie.SearchMovieInstance(pMovieName);
		}

		private string value(string pField)
		{
			if (mModel == null) {
				return null;
			}
			FieldInfo field = typeof(T).GetField(pField);
			return field == null ? null : field.GetValue(mModel) as string;
		}
	}
}
