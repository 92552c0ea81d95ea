using System;
using System.Collections.Generic;

namespace Jalsato.Ville
{
	/// <summary>
	/// Holds one model object per type. Saving a model with notification sends a ModelNotifier to
	/// every attached observer.
	/// </summary>
	public class Database
	{
		private Dictionary<Type, object> mModels = new Dictionary<Type, object>();
		private List<IObserver> mObservers = new List<IObserver>();

		public void Attach(IObserver pObserver)
		{
			if (!mObservers.Contains(pObserver)) {
				mObservers.Add(pObserver);
			}
		}

		public void Detach(IObserver pObserver)
		{
			mObservers.Remove(pObserver);
		}

		public T Get<T>() where T : class
		{
			object model;
			mModels.TryGetValue(typeof(T), out model);
			return model as T;
		}

		public void Save(object pModel, bool pNotify)
		{
			mModels[pModel.GetType()] = pModel;
			if (pNotify) {
				ModelNotifier notifier = new ModelNotifier(pModel.GetType());
				// Observers may detach while notified, so a copy is walked.
				foreach (IObserver observer in mObservers.ToArray()) {
					observer.Notify(notifier);
				}
			}
		}
	}
}
