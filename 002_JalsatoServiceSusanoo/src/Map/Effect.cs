/*
 * Base for map effects: Init stores the priority coefficient and sets the initialized flag that
 * subclasses check; Destroy removes the GameObject.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Map
{
	public abstract class Effect : MonoBehaviour
	{
		protected bool initialized
		{
			get;
			private set;
		}

		protected float coefficientOfPriority
		{
			get;
			private set;
		}

		public abstract void Update();


		public void Init(float coefOfPriority)
		{
			this.coefficientOfPriority = coefOfPriority;
			initialized = true;
		}

		public virtual void Destroy()
		{
			Destroy(gameObject);
		}
	}
}
