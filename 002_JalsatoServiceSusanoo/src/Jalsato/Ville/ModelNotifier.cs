using System;

namespace Jalsato.Ville
{
	/// <summary>
	/// Sent to the observers of a Database when a model of ModelType has been saved.
	/// </summary>
	public class ModelNotifier
	{
		public Type ModelType { get; private set; }

		public ModelNotifier(Type pModelType)
		{
			ModelType = pModelType;
		}
	}
}
