using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Threading;

using Rendario.Logging;

namespace Rendario.StateEngine
{
	/// <summary>
	/// Class to represent the current State of a system.  Different
	/// class instances of State can be created and assigned to different
	/// State Models to create a sort of Class heirarchy of State machines.
	/// Each state object represents a level in that heirarchy.
	/// </summary>
	public class State : IDisposable
	{
		/// <summary>Represents base <see cref="StateModel"/> chart element defined in EBD statechart.</summary>
		private StateModel chart = null;

        /// <summary>
        /// Contains any transitions that remain within this state such that no enter and exit
        /// action occurs.
        /// </summary>
        private List<Transition> inStateTransitions = new List<Transition>();

		/// <summary>Name of the <see cref="State"/>.</summary>
		private string name;



		/// <summary>A list of regions that can be contained within a state.</summary>
		List<StateRegion> regions = new List<StateRegion>();

        /// <summary>Background worker thread to handle DoActivity</summary>
        private BackgroundWorker doActivity = null;
        /// <summary>Gets or Sets the State Model in this State object.</summary>
        protected StateModel Chart
        {
            get { return chart; }
            set { chart = value; }
        }

        /// <summary>Gets the State Regions associated with this State.</summary>
        protected IEnumerable<StateRegion> Regions
        {
            get { return regions; }
        }

        /// <summary>Gets the Name of the State object.</summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Event that gets called upon entering this state.
        /// 
        /// This is an implementation of the Observer pattern.
        /// </summary>
		public event EventHandler<ExecuteEventArgs> ExecuteEnter;

        /// <summary>
        /// Event that gets called upon leaving this state.
        /// 
        /// This is an implementation of the Observer pattern.
        /// </summary>
        public event EventHandler<ExecuteEventArgs> ExecuteExit;

        /// <summary>
        /// Event that gets called during execution of this state.
        /// 
        /// This is an implementation of the Observer pattern.
        /// </summary>
        public event EventHandler<ExecuteDoEventArgs> ExecuteDo;

        // Set whenever the do activity handler returns.
        ManualResetEvent doActivityEnded = new ManualResetEvent(false);

		/// <summary>
		/// Initializes an instance of the <see cref="State"/> class.
		/// </summary>
		/// <param name="name">Name of the state to initialize.</param>
		internal State(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// Constructor sets the State Chart of this state.
		/// </summary>
		/// <param name="newChart">New State Chart to add this state to.</param>
        internal State(StateModel newChart, string name)
            : this(name)
		{
			chart = newChart;
		}

		public override string ToString()
		{
			return name;
		}

		/// <summary>
		/// Creates a transition that remains within this state.  In this case
		/// the enter and exit actions do not occur.
		/// </summary>
		/// <param name="name">The name of the new transition.</param>
		/// <param name="trigger">The trigger to activate the in-state transition.</param>
		/// <returns>A newly created in-state transition object.</returns>
		public Transition CreateInStateTransition(string name, Trigger trigger)
		{
			// Create the new transition and add it to the list of transitions.
			Transition newTran = new Transition(chart, name, this, trigger, this, true);
			inStateTransitions.Add(newTran);

			// Return the results
			return newTran;
		}

        /// <summary>
        /// Creates a new child state region that default to a history type of None.
        /// </summary>
        /// <param name="regionName">The name of the new state region.</param>
        /// <returns>The newly created state region that is a child of this state.</returns>
        public StateRegion CreateRegion(string regionName)
        {
            // Create a new region in this current state with a default history value of none.
            StateRegion newRegion = new StateRegion(this.chart, regionName);
            regions.Add(newRegion);

            return newRegion;
        }

		/// <summary>
		/// Creates a new child state region with the given history type.
		/// </summary>
		/// <param name="regionName">The name of the new state region.</param>
        /// <param name="historyType"></param>
		/// <returns>The newly created state region that is a child of this state.</returns>
		public StateRegion CreateRegion(string regionName, StateRegion.HistoryType historyType)
		{
			// Create a new region in this current state
			StateRegion newRegion = new StateRegion(this.chart, regionName, historyType);
			this.regions.Add(newRegion);

			return newRegion;
		}

		/// <summary>
		/// Processes a triggered call for this state.  If the transition contains child 
		/// state regions, calls the child to process the trigger.
		/// </summary>
		/// <param name="trigger">
        /// The trigger passed when calling to transition the state.
        /// </param>
		/// <param name="e">Contains data passed in from the trigger function.</param>
		internal bool ProcessTrigger(Trigger trigger, ExecuteEventArgs e)
		{
			// This is a hierarchical state machine, check if any substates will consume this trigger
			bool returnValue = false;
			foreach (StateRegion region in regions)
			{
				// If no substate consumed the trigger, then this state machine can try to process the trigger
				returnValue |= region.ProcessTrigger(trigger, e);
			}

			// No child implementation, process the Trigger for this statemachine
            // It is possible to have no child regions but still have InStateTransitions, so 
            // this needs to check for their existance
            if (!returnValue)
			{
				foreach(Transition currTran in inStateTransitions)
				{
					// If the old trigger equals the one currently sent in, then process
					if (currTran.Trigger == trigger)
						returnValue |= currTran.ProcessTrigger(trigger, e);
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Returns the current state of this state object in heirarchy
		/// by looping through all of the child regions and getting
		/// those state representations.
		/// </summary>
		internal List<State> CurrentStates()
		{
			List<State> allEnteredStates = new List<State>();
			allEnteredStates.Add(this);

			// See if any of the current state's regions will also return values
			foreach (StateRegion region in this.regions)
			{
				allEnteredStates.AddRange(region.CurrentStates());
			}

			return allEnteredStates;
		}

		/// <summary>
		/// Function to execute when this State is entered.
		/// </summary>
		/// <param name="e">Event Arguments sent in from the trigger.</param>
        internal void Enter(ExecuteEventArgs e)
		{
            Log.Trace("[" + chart.Name + "] Enter: " + this.Name);
			// Publish the function, passing the state machine as sender and
			// event args as additional args as defined by the base class State.
			this.OnExecuteEnter(e);

			// Now enter all child regions, let them process their Child states
            foreach (StateRegion region in regions)
			{
				region.Enter(e);
			}

            // If this state contains a DoActivity then start it up!
            if (this.ExecuteDo != null)
            {
                Log.Trace("[" + chart.Name + "] Starting Do Activity");
                // The signal is reset so Exit waits for this run's end, not a previous
                // one's.
                doActivityEnded.Reset();
                doActivity = new BackgroundWorker();
                doActivity.WorkerSupportsCancellation = true;
                doActivity.DoWork += new DoWorkEventHandler(doActivity_DoWork);
                // The trigger's value is passed to the worker and reaches ExecuteDo as
                // ExecuteDoEventArgs.Value.
                doActivity.RunWorkerAsync(e.Value);
            }
		}

		/// <summary>
		/// Function to execute when this State is exited.
		/// </summary>
		/// <param name="e">Event Arguments sent in from the trigger.</param>
		internal void Exit(ExecuteEventArgs e)
		{
			// The region exit needs to go first and cleanup the 
			// current state before leaving
            foreach (StateRegion region in regions)
			{
				// Children exit first so the innermost states leave before this state's exit
				// action runs.
				region.Exit(e);
			}

            // Call the event to notify any hierarchy of state machines
            // in other State containers
            this.OnExecuteExit(e);

            Log.Trace("[" + chart.Name + "] Exit: " + this.Name);
            // Cleanup our do activity if we need too
            if (this.ExecuteDo != null && this.doActivity.IsBusy)
            {
                this.doActivity.CancelAsync();
                // Blocks the exiting thread, which holds the transition lock, until the handler
                // returns; only then does the next state's entry begin.
                this.doActivityEnded.WaitOne();
                Log.Trace("[" + chart.Name + "] Do Activity canceled");
            }
		}

		/// <summary>
		/// Prints out in a StateVector format for each
		/// state represented by this State including its 
		/// children.
		/// </summary>
		/// <param name="output">StringBuilder containing the description.</param>
		internal virtual void GetStateVectorDescription(StringBuilder output)
		{
			// Check if any regions are defined, if so as need to traverse all child logical
			// statemachines until the lowest depth has been reached
			bool addComma = false;
			// Output looks like Name<RegionA,RegionB>, with each region writing its current state
			// recursively, for example Door<Closed,Locked>.
			output.Append(this.name);
			if (this.regions.Count > 0)
			{
				output.Append("<");
				foreach (StateRegion region in this.regions)
				{
					if (addComma)
						output.Append(",");

					region.GetStateVectorDescription(output);
					addComma = true;
				}

				output.Append(">");
			}
		}

		/// <summary>Raised when this state enters its state machine.</summary>
		/// <param name="e">Set of arguments to pass to subscribers.</param>
        protected void OnExecuteEnter(ExecuteEventArgs e)
		{
			// This is an ObserverDesign, as there are multiple classes
			// listening in, only call them by calling the delegate not
			// using the default Event

			if (this.ExecuteEnter != null)
                this.ExecuteEnter(this, e);
		}

		/// <summary>Raised when this state exits its state machine.</summary>
		/// <param name="e">Set of arguments to pass to subscribers.</param>
        protected void OnExecuteExit(ExecuteEventArgs e)
		{
			// This is an ObserverDesign, as there are multiple classes
			// listening in, only call them by calling the delegate not
			// using the default Event

			if (this.ExecuteExit != null)
				this.ExecuteExit(this, e);
		}

        void doActivity_DoWork(object sender, DoWorkEventArgs e)
        {
            // Set the name of the thread for debugging, testing and error handling; a reused pool
            // thread may already hold a name that the runtime lets no one set again.
            try
            {
                Thread.CurrentThread.Name = this.Name + "_DoActivity";
            }
            catch (InvalidOperationException)
            {
            }

            if (this.ExecuteDo != null)
            {
                // Create the event args and pass the background worker to the do activity
                this.ExecuteDo(this, new ExecuteDoEventArgs(e.Argument, this.doActivity, this.chart));

                // The signal is set whenever the handler returns, so an Exit that still sees the
                // worker busy after a normal end does not wait for a cancel that never comes.
                if (doActivity.CancellationPending)
                {
                    e.Cancel = true;
                }
                doActivityEnded.Set();
            }
        }

        #region IDisposable Members

        /// <summary>
        /// IDisposable.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cleanup Managed Resources
                if (doActivity != null)
                    doActivity.Dispose();

                if (doActivityEnded != null)
                    doActivityEnded.Close();
            }
        }

        #endregion
    }
}
