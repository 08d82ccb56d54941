using System;
using System.ComponentModel;

namespace Rendario.StateEngine
{
	/// <summary>
	/// Container to represent passed in arguments when a transition is executed.
	/// </summary>
	public class ExecuteEventArgs : EventArgs
    {
        private object val;

        /// <summary>
        /// Gets the value passed in when the transition is evaluated.
        /// </summary>
        public object Value
        {
            get { return val; }
        }

        /// <summary>
        /// Constructor, sets the value when transition is triggered.
        /// </summary>
        /// <param name="value"></param>
		public ExecuteEventArgs(object value)
		{
            val = value;
		}
	}

    /// <summary>
    /// Container to represent passed in arguments when a state's do activity
    /// is executed.
    /// </summary>
    public class ExecuteDoEventArgs : ExecuteEventArgs
    {
        private BackgroundWorker worker;
        private Trigger finishedTrigger = null;
        private StateModel stateModel = null;

        /// <summary>
        /// Gets a value indicating whether the state exit has been called.
        /// </summary>
        public bool CancellationPending
        {
            // True once State.Exit has called CancelAsync; a long ExecuteDo handler should poll it
            // and return, because Exit waits for that.
            get { return worker.CancellationPending; }
        }

        /// <summary>
        /// Gets or sets the trigger to invoke when the background worker's  
        /// processing has completed.
        /// </summary>
        public Trigger FinishedTrigger
        {
            get { return finishedTrigger; }
            set { finishedTrigger = value; }
        }

        /// <summary>
        /// Constructor, sets up the background worker's trigger.
        /// </summary>
        /// <param name="value"></param>
        public ExecuteDoEventArgs(object value, BackgroundWorker worker, StateModel stateModel)
            : base(value)
        {
            if (worker == null)
            {
                throw new ArgumentNullException("worker");
            }

            this.worker = worker;
            this.stateModel = stateModel;
            // Attach the worker done event handler to trigger a new transition
            // if a trigger has been set for it.
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
        }

        /// <summary>
        /// Runs when the do activity ends, including after a cancel requested from State.Exit.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // If a trigger is set for sending a transition, send it.
            if (finishedTrigger != null)
            {
                // A cancelled activity fires no trigger, so leaving a state never feeds its
                // finished trigger back into the model.
                if (!e.Cancelled)
                {
                    Rendario.Logging.Log.Trace("[" + stateModel.Name + "] Do Activity finished, fire trigger : " + finishedTrigger.Name);
                    // This call takes the model's transition lock again, so the finished trigger
                    // is queued behind any trigger still being processed.
                    this.stateModel.ProcessTrigger(finishedTrigger);
                }
            }
            else
            {
                Rendario.Logging.Log.Trace("[" + stateModel.Name + "] Do Activity finished");
            }
        }
    }
}
