using System;

namespace Rendario.StateEngine
{
	/// <summary>
	/// Arguments to publish when the StateModel signals to other objects that
	/// its current state has changed.
	/// </summary>
	public class StateChangedEventArgs : EventArgs
	{
		private State currentState;

		/// <summary>
		/// Set from the <see cref="StateModel"/> to signal any classes
		/// listening on to a state change has been triggered.
		/// </summary>
		public State CurrentState
		{
			get { return this.currentState; }
		}

		/// <summary>
		/// Constructor to initialize new object with its current state of the
		/// base class.
		/// </summary>
		/// <param name="currentState">The current state of the state chart.</param>
		public StateChangedEventArgs(State currentState)
		{
			// This is the end state of the transition or the state resumed from history, not the
			// full state vector.
			this.currentState = currentState;
		}
	}
}
