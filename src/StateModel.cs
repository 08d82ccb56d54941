using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.ObjectModel;

using Rendario.Logging;

namespace Rendario.StateEngine
{
	/// <summary>
	/// A state chart to contain all of the information about
	/// states and transitions.  This state chart can contain multiple
	/// state regions that can be exercised in parallel or in a concurrent
	/// manner.
	/// </summary>
	public class StateModel : State
	{
        /// <summary>Fires when the state has been changed.</summary>
		public event EventHandler<StateChangedEventArgs> StateChanged;


        /// <summary>
        /// This is the lock for all transitions, this needs to be locked when
        /// transiting between the states.
        /// </summary>
        private object transitionLock = new object(); // just need a simple unique object as a lock.

		/// <summary>
		/// StateModel constructor that initializes all child regions
		/// and the state table.
		/// </summary>
		/// <param name="name">Name of the state model.</param>
        public StateModel(string name)
            : base(name)
		{
            // Start by assigning the chart to this state model, this is the top level
            // regardless of if there are additional logical state charts created in the levels
            // below.
            Chart = this;
		}

		/// <summary>
		/// Called to trigger a state chart change.
		/// </summary>
		/// <param name="trigger">Standard entry point into the state chart.</param>
        public bool ProcessTrigger(Trigger trigger, ExecuteEventArgs e)
		{
            bool processed = false;

            if (trigger != null)
            {
                // One lock per model serialises triggers, so worker-completion triggers and caller
                // triggers never interleave.
                lock (transitionLock)
                {
                    StringBuilder currentState = new StringBuilder();
                    this.GetStateVectorDescription(currentState);
                    
                    // Pass the trigger to the base class so it can process it first.
                    Log.Trace("[" + this.Name + "] Processing trigger : " + trigger.Name);
    		        Log.Trace("[" + Name + "] Current State = " + currentState.ToString());

                    // Calls State.ProcessTrigger so that every top-level region is offered the
                    // trigger.
                    processed = base.ProcessTrigger(trigger, e);

                    Log.Trace("[" + this.Name + "] Finished processing trigger : " + trigger.Name);
                }
            }

            return processed;
		}

        /// <summary>
        /// Called to trigger a state chart change.
        /// Passes a new ExecuteEventArgs(null) for the extra arguments.
        /// </summary>
        /// <param name="trigger">Standard entry point into the state chart.</param>
        public bool ProcessTrigger(Trigger trigger)
        {
            if (trigger != null)
                return ProcessTrigger(trigger, new ExecuteEventArgs(null));

            // A null trigger is ignored and reported as not processed.
            return false;
        }

		/// <summary>
		/// Returns the current state of this state object in heirarchy
		/// by looping through all of the child regions and getting
		/// those state representations.
		/// </summary>
		public ReadOnlyCollection<State> CurrentStates()
		{
			// Unlike State.CurrentStates, the model itself is left out and only states inside its
			// regions are listed.
			List<State> allEnteredStates = new List<State>();
			
			// See if any of the current state's regions will also return values
			foreach (StateRegion region in this.Regions)
			{
				allEnteredStates.AddRange(region.CurrentStates());
			}

            return new ReadOnlyCollection<State>(allEnteredStates);
		}

		/// <summary>
		/// Prints out in a StateVector format for each
		/// state represented by this State including its 
		/// children.
		/// </summary>
        /// <remarks>
        /// This is different than the base class implementation as it alters
        /// the output based on the StateModel having overridden the written
        /// state vector..
        /// </remarks>
		/// <param name="output">StringBuilder containing the StateModel description.</param>
		internal override void GetStateVectorDescription(StringBuilder output)
		{
			// Check if any regions are defined, if so as need to traverse all child logical
			// statemachines until the lowest depth has been reached
			bool addComma = false;
			// The model's own name is omitted, so the vector is just the regions, such as
			// Idle,Off.
			foreach (StateRegion region in this.Regions)
			{
				if (addComma)
					output.Append(",");

				region.GetStateVectorDescription(output);
				addComma = true;
			}
		}

		/// <summary>
		/// Returns the description of the state vector for this statemachine.
		/// </summary>
		/// <returns>A string representing the current vector state of this state model.</returns>
		public override string ToString()
		{
			StringBuilder output = new StringBuilder();
			this.GetStateVectorDescription(output);
			return output.ToString();
		}

        /// <summary>
        /// Function to execute when this State is entered.
        /// Passes off a new ExecuteEventArgs(null) for the extra data.
        /// Call after creating all of the transisions in the model to turn on the model.
        /// </summary>
        public void Run()
        {
            // Entering the model runs each region's init transition; regions and transitions must
            // exist before this is called.
            this.Enter(new ExecuteEventArgs(null));
        }

        /// <summary>For state machines at the top level that change state, invokes the StateChanged Event if subscribed to listeners.</summary>
        /// <param name="e">Event arguments to pass to subscribers of StateChanged.</param>
        internal void OnStateChanged(StateChangedEventArgs e)
        {
            if (StateChanged != null)
                StateChanged(this, e);
        }

	}
}
