using System;

using Rendario.Logging;

namespace Rendario.StateEngine
{
    /// <summary>
    /// Class to represent a Transition between two states in a state machine.
    /// </summary>
    public class Transition
    {
        #region Member Variables

        // Member variables to define this transition i.e. from beginning State, with Trigger, to end State
        private State beginState;
        /// <summary>
        /// endState is the state a regional transition moves its region to; for an in-state
        /// transition it is the same state as beginState.
        /// </summary>
        private State endState;
        private string name;
        private Trigger trigger;
        private StateModel chart;
        /// <summary>
        /// When true, the begin state's exit and the StateChanged event are skipped, and only guard
        /// and Execute run.
        /// </summary>
        bool inStateTransition;

        //**********************************************
        // This transition is being evaluated, if below 
        // events are not null i.e. have delegates assigned to
        // them, then call the delegates

        /// <summary>
        /// Event for when the transition is triggered.
        /// </summary>
        public event EventHandler<ExecuteEventArgs> Execute;

        /// <summary>
        /// Event when the transition guard is evaluated.
        /// </summary>
        public event EventHandler<GuardEventArgs> EvaluateGuard;

        #endregion

        // Accessors for member variables

        /// <summary>
        /// Gets the beginning state for this transition.
        /// </summary>
        public State BeginState
        {
            get { return beginState; }
        }

        /// <summary>
        /// Gets the trigger associated with this transition.
        /// </summary>
        public Trigger Trigger
        {
            get { return trigger; }
        }

        /// <summary>
        /// Gets the ending state for this transition.
        /// </summary>
        public State EndState
        {
            get { return endState; }
        }

        /// <summary>
        /// Gets the name of this transition.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        internal StateModel Chart
        {
            get { return chart; }
        }

        internal bool InStateTransition
        {
            get { return inStateTransition; }
        }
	
        // Constructor with parameters that intializes all member variables

        /// <summary>
        /// Constructor to initialize transition with name, transition between 
        /// starting state and ending state with a trigger to call to transition 
        /// between the two states.
        /// </summary>
        /// <param name="chart">State model that this transition applies to.</param>
        /// <param name="name">Name of the transition to create.</param>
        /// <param name="beginState">Beginning state for the state transition.</param>
        /// <param name="trigger">Trigger to be called in the beginning state in order to call this transition.</param>
        /// <param name="endState">Ending state for the state transition.</param>
        internal Transition(StateModel chart, string name, State beginState, Trigger trigger, State endState)
            : this(chart, name, beginState, trigger, endState, false)
        {
        }

        /// <summary>
        /// The transition is not added to any list here; the creating region or state records it,
        /// and only those lists are searched when triggers are processed.
        /// </summary>
        internal Transition(StateModel chart, string name, State beginState, Trigger trigger, State endState, bool inStateTransition)
        {
            this.chart = chart;
            this.name = name;
            this.beginState = beginState;
            this.trigger = trigger;
            this.endState = endState;
            this.inStateTransition = inStateTransition;
        }

        // Methods to call when these events happen, i.e. if this event has a delegate that
        // has handlers attached to it, trigger the event with the appropriate arguments
        // by calling the delegate

        /// <summary>
        /// Invokes the Execute event handler for this transition.
        /// </summary>
        /// <param name="e"></param>
        protected void OnExecute(ExecuteEventArgs e)
        {
            if (Execute != null)
                Execute(this, e);
        }

        /// <summary>
        /// Invokes the Evaluate event hadler for this transition.
        /// </summary>
        /// <param name="e"></param>
        protected void OnEvaluateGuard(GuardEventArgs e)
        {
            if (EvaluateGuard != null)
                EvaluateGuard(this, e);
        }

        // Method to process the trigger, if the trigger passed equals this transition's Trigger
        // then evaluate the guard clause, if the guard clause returns true then transition
        // the states, after transitioning call the StateChanged event.

        /// <summary>
        /// Processes a triggered call for this transition.  If the transition passes
        /// the Condition check, the state transition will take place.
        /// </summary>
        /// <param name="firedTrigger">The trigger passed when calling to transition the state.</param>
        /// <param name="e">Contains data passed in from the trigger function.</param>
        internal bool ProcessTrigger(Trigger firedTrigger, ExecuteEventArgs e)
        {
            // A false result lets the caller keep searching other transitions and then the current
            // state's child regions.
            bool returnValue = false;

            // Create event arguments to pass to any delegates.
            GuardEventArgs guardArgs = new GuardEventArgs();

            // If the event's publisher trigger pointer equals this trigger pointer,
            // then continue evaluating
            if (this.trigger == firedTrigger)
            {
                // Evaluate the conditions of this transition
                OnEvaluateGuard(guardArgs);
                // GuardEventArgs starts with ConditionResult true, so a transition with no guard
                // handler always fires once its trigger matches.
                returnValue = guardArgs.ConditionResult;

                // If all conditional logic evaluated to be true, then continue
                // in transitioning states
                if (returnValue)
                {
                    // Exit runs before Execute, so Execute handlers see the begin state already
                    // exited and its regions reset when they have no history.
                    if(!InStateTransition)
                    {
                        Log.Trace("[" + Chart.Name + "] Transition : " + this.Name);
                        // Call the exit function of the beginning state
                        this.beginState.Exit(e);
                    }
                    else
                    {
                        Log.Trace("[" + Chart.Name + "] In-State transition : " + this.Name);
                    }

                    // Publish/trigger the execution event, signalling that the 
                    // current/active state as well as the trigger has been 
                    // calculated and is about to be transitioned to.
                    OnExecute(e);

                    // Set the current state to the new end state.
                    if (!InStateTransition)
                    {
                        // StateChanged fires before the region updates its current state and
                        // enters the end state, so handlers see the new state before its enter
                        // actions have run.
                        Chart.OnStateChanged(new StateChangedEventArgs(this.endState));
                    }
                }
            }

            // True only when the trigger matched by reference and the guard passed.
            return returnValue;
        }
    }

    /// <summary>
    /// Class to pass data when the guard condition is evaluated.
    ///  Example Usage:
    ///  // Create the event handler
    ///  transition1.EvaluateGuard += new EventHandler&lt;GuardEventArgs&gt;(OnEvaluateGuard);
    ///  
    ///  // The handler that evaluates the guard condition
    ///  private void OnEvaluateGuard(Object sender, GuardEventArgs e)
    ///  {
    ///      if(this.a > 2 && this.b == 1)
    ///          e.ConditionResult = true;
    ///      else
    ///          e.ConditionResult = false;
    ///  }
    ///  </summary>
    public class GuardEventArgs : EventArgs
    {
        /// <summary>Holds the result of evaluating the guard condition.</summary>
        private bool conditionResult = true;

        /// <summary>
        /// Gets or sets the result of the condition assigned to this event.
        /// </summary>
        public bool ConditionResult
        {
            get { return conditionResult; }
            set { this.conditionResult = value; }
        }
    }
}
