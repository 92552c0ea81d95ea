/*
 * Models one tutorial stage as a list of actions, a subset registered as triggers, and callbacks
 * run afterwards. Init switches view if a state was set, logs the name, and initializes every
 * action. Event asks the triggers in turn. The first one that accepts the event disposes all
 * actions, runs the post actions in insertion order, and makes Event return true. The nested
 * Builder fills a single private Step in place and hands back that same instance from Build.
 */
namespace Jalsato.Service.Susanoo.Tutorial
{
	using Jalsato.Ville;
	using System;
	using System.Collections.Generic;

	public class Step
	{
		string name;
		string state;
		List<IAction> actions = new List<IAction>();
		List<Action> postActions = new List<Action>();
		List<ITrigger> triggerList = new List<ITrigger>();

		Step()
		{
		}

		public void Init()
		{
			// A null state leaves the current view unchanged. A null name skips the log line.
			if (state != null) {
				ViewEngine.GetInstance().ChangeView(state);
			}

			if (name != null) {
				ErrorEngine.Log("Tutorial step: " + name);
			}

			foreach (IAction action in actions) {
				action.Init();
			}
		}

		public bool Event(Event e, object obj = null)
		{
			// A step with no triggers can never finish. It returns false on every event.
			if (triggerList.Count == 0) {
				ErrorEngine.LogError("no trigger is set");
				return false;
			}

			// Triggers are asked in insertion order, and the first one that returns true ends the
			// step. Later triggers are not asked.
			foreach (ITrigger action in triggerList) {
				if (action.Event(e, obj)) {
					Dispose();
					return true;
				}
			}
			return false;
		}

		public bool ShouldSkip(Event e, object obj)
		{
			// This is true only if every action agrees to skip, and any refusal returns false at
			// once. A step with no actions returns true.
			foreach (IAction action in actions) {
				if (!action.ShouldSkip(e, obj)) {
					return false;
				}
			}
			return true;
		}

		void Dispose()
		{
			foreach (IAction action in actions) {
				action.Dispose();
			}

			// Post actions run after all actions are disposed, in the order they were added.
			foreach (Action action in postActions) {
				action();
			}
		}

		public class Builder
		{
			Step step;

			public Builder()
			{
				this.step = new Step();
			}

			public Step Build()
			{
				// Build hands out the builder's own Step, so calling builder methods after Build
				// still changes it.
				return step;
			}

			public Builder SetState(string state)
			{
				step.state = state;
				return this;
			}

			public Builder AddAction(IAction action)
			{
				step.actions.Add(action);
				return this;
			}

			public Builder AddTrigger(ITrigger action)
			{
				action.SetTrigger(true);
				step.triggerList.Add(action);
				return this;
			}

			public Builder AddActionAsTrigger(IAction action)
			{
				// The action is added either way. A non-ITrigger is only logged and never becomes
				// a trigger.
				AddAction(action);
				if (action is ITrigger) {
					AddTrigger((ITrigger)action);
				} else {
					ErrorEngine.LogError("ITrigger is not implemented");
				}
				return this;
			}

			public Builder AddPostAction(Action action)
			{
				step.postActions.Add(action);
				return this;
			}

			public Builder SetName(string name)
			{
				step.name = name;
				return this;
			}
		}
	}
}
