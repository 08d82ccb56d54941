using System;
using System.Collections.Generic;
using System.Text;

namespace Rendario.StateEngine
{
	/// <summary>
	/// A state region is a container inside of a state that holds
	/// exactly one state.  Using a region allows an UML style complex 
	/// state to be created.
	/// </summary>
	public class StateRegion
	{
		/// <summary>Represents child <see cref="State"/> elements defined in EBD statechart.</summary>
		private List<State> states = null;

		/// <summary>
		/// A placeholder state that exists only so the init transition has a begin state; the
		/// region rests here until first entered and whenever it resets.
		/// </summary>
		private State initialState = null;
		private State currentState = null;

        /// <summary>Represents child <see cref="State"/> transition elements defined in EBD statechart.</summary>
        private List<Transition> transitions;

		private StateModel chart = null;

        /// <summary>Type of History for the Region.</summary>
        HistoryType historyType;


        /// <summary>Gets the Name of the State Region</summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>Name of the <see cref="StateRegion"/>.</summary>
		private string name;

		/// <summary>
		/// Constructor for State Region.
		/// </summary>
		/// <param name="chart">The state chart to create this region in.</param>
		/// <param name="name">The name of the State Region.</param>
		internal StateRegion(StateModel chart, string name)
		{
			this.chart = chart;
			this.transitions = new List<Transition>();
			this.states = new List<State>();
            this.name = name;

			// Create the initial state
			this.initialState = this.CreateState(name + "_Initial");
            // Starting at the initial state makes the first Enter run the init transition.
            this.currentState = this.initialState;
		}

        /// <summary>
        /// Constructor for State Region with history.
        /// </summary>
        /// <param name="chart">The state chart to create this region in.</param>
        /// <param name="name">The name of the State Region.</param>
        /// <param name="historyType"></param>
        internal StateRegion(StateModel chart, string name, HistoryType historyType)
		    : this(chart, name)
		{
			this.historyType = historyType;
		}

		/// <summary>
		/// Creates a transition to switch from a begin state to a new end state.
		/// </summary>
		/// <param name="name">The name of the transition.</param>
		/// <param name="beginState">The state to begin the transition from.</param>
		/// <param name="trigger">The trigger that causes the transition to take place.</param>
		/// <param name="endState">The state to end the transition with.</param>
		/// <returns>A new state transition object.</returns>
		public Transition CreateTransition(string name, State beginState, Trigger trigger, State endState)
		{
			// Create the new transition and add it to the list of transitions.
			Transition newTran = new Transition(this.chart, name, beginState, trigger, endState);
			this.transitions.Add(newTran);
			
			// Return the results
			return newTran;
		}

		/// <summary>
		/// Creates an initialize transition noting the starting state.
		/// </summary>
		/// <param name="endState">The state to end the transistion with.</param>
		/// <returns>A new state transition object.</returns>
		public Transition CreateInitTransition(State endState)
		{
			// Create the new transition and add it to the list of transitions.
			Transition newTran = new Transition(this.chart, "init_" + this.name, this.initialState,
				Trigger.InitializeTrigger, endState);

			this.transitions.Add(newTran);
			
			// Return the results
			return newTran;
		}

		/// <summary>
		/// Creates a new state for use with this state region.
		/// </summary>
		/// <param name="stateName">The name of the new state.</param>
		/// <returns>The state that has been created.</returns>
		public State CreateState(string stateName)
		{
			// Create the new state and add it to the list of states.
			State newState = new State(this.chart, stateName);
			this.states.Add(newState);

			// Return the results.
			return newState;
		}

		internal void Enter(ExecuteEventArgs e)
		{
            // If this state uses history we should enter the last state
            // that we were in!
		    if (this.currentState == this.initialState)
		    {
		        // Process the initalizing transition
		        bool success = false;
		        foreach (Transition currTran in transitions)
		        {
		            // If this transition begins at the initial state then evaluate it
		            if (currTran.BeginState == this.initialState)
		            {
		                // The init transition is processed with null args, so its Execute handlers
		                // receive null rather than the entering trigger's data.
		                success = currTran.ProcessTrigger(Trigger.InitializeTrigger, null);
		                if (success)
		                {
		                    this.currentState = currTran.EndState;
                            this.currentState.Enter(e);
                            break;
		                }
		            }
		        }
		    }
            else
            {
                this.currentState.Enter(e);
                // Resuming from history raises StateChanged here because no transition runs to
                // raise it.
                this.chart.OnStateChanged(new StateChangedEventArgs(this.currentState));
            }
		}

		internal void Exit(ExecuteEventArgs e)
		{
			this.currentState.Exit(e);

            // Shallow history keeps currentState, so the next Enter resumes it; None resets so the
            // init transition runs again.
            if (this.historyType == HistoryType.None)
                this.currentState = this.initialState;
		}

		internal void GetStateVectorDescription(StringBuilder output)
		{
			this.currentState.GetStateVectorDescription(output);
		}

		internal List<State> CurrentStates()
		{
			List<State> allEnteredStates = new List<State>();
			allEnteredStates.AddRange(this.currentState.CurrentStates());
			return allEnteredStates;
		}
		
		internal bool ProcessTrigger(Trigger trigger, ExecuteEventArgs e)
		{
			bool returnValue = false;

			// First try and process the trigger on this level
			foreach (Transition currTran in transitions)
			{
				// if this transition has y as a current state and equals the current trigger
				// to process, then process it
				if (currTran.BeginState == this.currentState &&
					currTran.Trigger == trigger)
				{
					// The first matching transition whose guard passes wins; later ones with the
					// same trigger are not tried.
					returnValue = currTran.ProcessTrigger(trigger, e);
					if (returnValue)
					{
                        this.currentState = currTran.EndState;
                        this.currentState.Enter(e);
                        break;
					}
				}
			}

			// If we were unsuccessful in processing the trigger at this level
			// Try and processing it at the current state.
			if (!returnValue)
				returnValue = this.currentState.ProcessTrigger(trigger, e);

			return returnValue;
		}

        /// <summary>
        /// Represents methods to use in history item for region.
        /// 
        /// None:  No history
        /// Shallow:  Records only the top level state of a region
        /// </summary>
        public enum HistoryType
        {
            None,
            Shallow
        }
	}
}
