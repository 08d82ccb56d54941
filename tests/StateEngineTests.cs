/*
 * xUnit tests that drive the state engine through Run and ProcessTrigger. They check the model's
 * text form, its CurrentStates list and the order of entries in a shared log. A Light fixture,
 * built fresh for each test, logs every enter, exit and StateChanged event. Other tests build
 * their own models for guards, do-activities on a worker thread, a held synchronization context
 * and trace output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Rendario.StateEngine.Tests
{
    public class StateEngineTests
    {
        // Light {On, Off}, On holding the parallel regions Mode (shallow history) {Dim, Bright}
        // and Fan (no history) {Slow, Fast}.
        private readonly List<string> log = new List<string>();
        /// <summary>
        /// Tests must pass these exact instances, since a new Trigger with the same name is not
        /// matched.
        /// </summary>
        private readonly Trigger toggle = new Trigger("toggle");
        private readonly Trigger up = new Trigger("up");
        private readonly StateModel model = new StateModel("Light");
        private readonly State on;
        /// <summary>
        /// Kept so a test can attach an Execute handler to it before Run.
        /// </summary>
        private readonly Transition toggleOff;

        public StateEngineTests()
        {
            StateRegion light = this.model.CreateRegion("Light");
            this.on = light.CreateState("On");
            State off = light.CreateState("Off");
            light.CreateInitTransition(this.on);
            this.toggleOff = light.CreateTransition("toggleOff", this.on, this.toggle, off);
            light.CreateTransition("toggleOn", off, this.toggle, this.on);

            // Mode keeps shallow history while Fan has none, which the history test tells apart.
            StateRegion mode = this.on.CreateRegion("Mode", StateRegion.HistoryType.Shallow);
            State dim = mode.CreateState("Dim");
            State bright = mode.CreateState("Bright");
            mode.CreateInitTransition(dim);
            mode.CreateTransition("brighten", dim, this.up, bright);
            // Never taken: the outer toggleOff is tried first.
            mode.CreateTransition("toggleBright", dim, this.toggle, bright);

            StateRegion fan = this.on.CreateRegion("Fan");
            State slow = fan.CreateState("Slow");
            State fast = fan.CreateState("Fast");
            fan.CreateInitTransition(slow);
            fan.CreateTransition("speedUp", slow, this.up, fast);

            // The handlers cast the sender to State and log its Name.
            foreach (State state in new[] { this.on, off, dim, bright, slow, fast })
            {
                state.ExecuteEnter += (s, e) => this.log.Add("enter " + ((State)s).Name);
                state.ExecuteExit += (s, e) => this.log.Add("exit " + ((State)s).Name);
            }
            this.model.StateChanged += (s, e) => this.log.Add("changed " + e.CurrentState.Name);
        }

        [Fact]
        public void Run_EntersEveryRegionsInitState()
        {
            this.model.Run();

            // The text form shows a composite state followed by each region's active state in
            // angle brackets, in region creation order.
            Assert.Equal("On<Dim,Slow>", this.model.ToString());
        }

        [Fact]
        public void ProcessTrigger_ExitsInnermostFirstThenExecutesPublishesAndEnters()
        {
            // Attached before Run; the log is then cleared so only the transition's own entries
            // are compared.
            this.toggleOff.Execute += (s, e) => this.log.Add("execute " + e.Value);
            this.model.Run();
            this.log.Clear();

            Assert.True(this.model.ProcessTrigger(this.toggle, new ExecuteEventArgs(7)));

            // Expected order: inner states exit before On, then Execute gets the value 7, then
            // StateChanged for Off, and only then is Off entered.
            Assert.Equal(new[] { "exit Dim", "exit Slow", "exit On", "execute 7", "changed Off", "enter Off" }, this.log);
            Assert.Equal("Off", this.model.ToString());
        }

        [Fact]
        public void ProcessTrigger_ReportsNullAndUnhandledTriggersAsNotProcessed()
        {
            this.model.Run();

            Assert.False(this.model.ProcessTrigger(null));
            // Triggers match by reference, not by name.
            Assert.False(this.model.ProcessTrigger(new Trigger("toggle")));
            Assert.Equal("On<Dim,Slow>", this.model.ToString());
        }

        [Fact]
        public void Guard_FailingGuardLetsTheNextTransitionWinAndTheFirstPassingWins()
        {
            Trigger go = new Trigger("go");
            StateModel guarded = new StateModel("Guarded");
            StateRegion region = guarded.CreateRegion("Region");
            State start = region.CreateState("Start");
            region.CreateInitTransition(start);
            // This guard fails, so "first" is taken; "second" also matches start and go but loses
            // because "first" passes first without any guard handler.
            region.CreateTransition("blocked", start, go, region.CreateState("Blocked")).EvaluateGuard += (s, e) => e.ConditionResult = false;
            region.CreateTransition("first", start, go, region.CreateState("First"));
            region.CreateTransition("second", start, go, region.CreateState("Second"));
            guarded.Run();

            Assert.True(guarded.ProcessTrigger(go));

            Assert.Equal("First", guarded.ToString());
        }

        [Fact]
        public void Nested_OuterTransitionWinsAndReentryRunsInit()
        {
            this.model.Run();

            this.model.ProcessTrigger(this.toggle);
            Assert.Equal("Off", this.model.ToString());

            // Mode still held Dim, so history and init agree here.
            this.model.ProcessTrigger(this.toggle);
            Assert.Equal("On<Dim,Slow>", this.model.ToString());
        }

        [Fact]
        public void Parallel_EveryRegionIsOfferedTheTrigger()
        {
            this.model.Run();

            // Up matches brighten in Mode and speedUp in Fan, and both move.
            Assert.True(this.model.ProcessTrigger(this.up));

            Assert.Equal("On<Bright,Fast>", this.model.ToString());
        }

        [Fact]
        public void History_ShallowResumesAndPublishesStateChanged_NoneRestartsFromInit()
        {
            this.model.Run();
            // Up leaves On at Bright and Fast; toggle then moves to Off, and the log is cleared so
            // only the return to On is checked.
            this.model.ProcessTrigger(this.up);
            this.model.ProcessTrigger(this.toggle);
            this.log.Clear();

            this.model.ProcessTrigger(this.toggle);

            // Mode resumes Bright by history, while Fan starts again at Slow from its init.
            Assert.Equal("On<Bright,Slow>", this.model.ToString());
            // The resumed Bright is entered before its StateChanged entry, while Slow, reached
            // through init, publishes StateChanged before its enter.
            Assert.Equal(new[] { "exit Off", "changed On", "enter On", "enter Bright", "changed Bright", "changed Slow", "enter Slow" }, this.log);
        }

        [Fact]
        public void InStateTransition_OfCompositeStateRunsGuardAndExecuteOnly()
        {
            Trigger nudge = new Trigger("nudge");
            bool allowed = false;
            Transition nudgeOn = this.on.CreateInStateTransition("nudgeOn", nudge);
            nudgeOn.EvaluateGuard += (s, e) => e.ConditionResult = allowed;
            nudgeOn.Execute += (s, e) => this.log.Add("execute " + e.Value);
            this.model.Run();
            this.log.Clear();

            // With the guard false the trigger counts as not processed.
            Assert.False(this.model.ProcessTrigger(nudge));
            allowed = true;
            Assert.True(this.model.ProcessTrigger(nudge, new ExecuteEventArgs(3)));

            // Only the Execute line appears, with no exit or enter, and the substates stay as they
            // were.
            Assert.Equal(new[] { "execute 3" }, this.log);
            Assert.Equal("On<Dim,Slow>", this.model.ToString());
        }

        [Fact]
        public void CurrentStates_ListsOuterBeforeInnerWithoutTheModel()
        {
            this.model.Run();

            // The model itself is not listed; On comes first, then its regions' states in creation
            // order.
            Assert.Equal(new[] { "On", "Dim", "Slow" }, this.model.CurrentStates().Select(s => s.Name));
        }

        [Fact]
        public void Trace_LinesReachATraceListener()
        {
            LineListener listener = new LineListener();
            // Trace.Listeners is shared by the whole process, so the listener is removed in
            // finally, whether the calls succeed or throw.
            Trace.Listeners.Add(listener);
            try
            {
                this.model.Run();
                this.model.ProcessTrigger(this.toggle);
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            Assert.Contains("[Light] Transition : toggleOff", listener.Lines);
            Assert.Contains("[Light] Exit: On", listener.Lines);
            Assert.Contains("[Light] Enter: Off", listener.Lines);
        }

        [Fact]
        public void DoActivity_GetsTheValueAndFiresItsFinishedTrigger()
        {
            Job job = new Job();
            object value = null;
            // The handler names Done as its finished trigger, and the test expects the model to
            // reach Finished after the handler returns.
            job.Working.ExecuteDo += (s, e) =>
            {
                value = e.Value;
                e.FinishedTrigger = job.Done;
            };
            job.Model.Run();

            job.Model.ProcessTrigger(job.Start, new ExecuteEventArgs(42));

            // The activity runs on another thread, so the test waits on the event with a timeout.
            Assert.True(job.FinishedEntered.Wait(5000));
            Assert.Equal(42, value);
            Assert.Equal("Finished", job.Model.ToString());
        }

        [Fact]
        public void DoActivity_LeavingTheStateCancelsItAndFiresNoTrigger()
        {
            Job job = new Job();
            ManualResetEventSlim started = new ManualResetEventSlim();
            bool sawCancel = false;
            bool returned = false;
            job.Working.ExecuteDo += (s, e) =>
            {
                e.FinishedTrigger = job.Done;
                started.Set();
                // Blocks until the engine asks it to stop, or 5 seconds pass.
                sawCancel = SpinWait.SpinUntil(() => e.CancellationPending, 5000);
                returned = true;
            };
            job.Model.Run();
            job.Model.ProcessTrigger(job.Start);
            Assert.True(started.Wait(5000));

            Assert.True(job.Model.ProcessTrigger(job.Stop));

            Assert.True(sawCancel);
            Assert.True(returned);
            // Done from Idle would also reach Finished, so a fired finished trigger would show up
            // here.
            Assert.False(job.FinishedEntered.Wait(500));
            Assert.Equal("Idle", job.Model.ToString());
            // The constructor rejects null as its second argument.
            Assert.Throws<ArgumentNullException>(() => new ExecuteDoEventArgs(1, null, job.Model));
        }

        [Fact]
        public void DoActivity_LeavingWhileTheEndedWorkerStillReportsBusyDoesNotHang()
        {
            // As on a UI thread: the worker's completion is posted to the thread that fires the
            // triggers and stays queued there, so the worker is still busy when Exit runs.
            Job job = new Job();
            HeldContext held = new HeldContext();
            job.Working.ExecuteDo += (s, e) => { };
            job.Model.Run();
            SynchronizationContext previous = SynchronizationContext.Current;
            // Set only while Start is processed, so the do-activity starts under it; the previous
            // context is restored in finally.
            SynchronizationContext.SetSynchronizationContext(held);
            try
            {
                job.Model.ProcessTrigger(job.Start);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            // The completion has been posted but will never run.
            Assert.True(held.Posted.Wait(5000));

            // Stop runs on a pool thread with a timeout, so a hang fails the Wait instead of
            // stalling the test run.
            Assert.True(Task.Run(() => job.Model.ProcessTrigger(job.Stop)).Wait(5000));
            Assert.Equal("Idle", job.Model.ToString());
        }

        /// <summary>Never runs a posted callback, as a thread still busy with a trigger does not yet.</summary>
        private class HeldContext : SynchronizationContext
        {
            public readonly ManualResetEventSlim Posted = new ManualResetEventSlim();

            public override void Post(SendOrPostCallback d, object state)
            {
                // Only signals that a post happened; the callback is dropped.
                this.Posted.Set();
            }
        }

        /// <summary>Job {Idle, Working, Finished}: start, stop and done move between them.</summary>
        private class Job
        {
            public readonly StateModel Model = new StateModel("Job");
            public readonly Trigger Start = new Trigger("start");
            public readonly Trigger Stop = new Trigger("stop");
            public readonly Trigger Done = new Trigger("done");
            public readonly State Working;
            public readonly ManualResetEventSlim FinishedEntered = new ManualResetEventSlim();

            public Job()
            {
                StateRegion region = this.Model.CreateRegion("Job");
                State idle = region.CreateState("Idle");
                State finished = region.CreateState("Finished");
                this.Working = region.CreateState("Working");
                region.CreateInitTransition(idle);
                region.CreateTransition("start", idle, this.Start, this.Working);
                region.CreateTransition("stop", this.Working, this.Stop, idle);
                // Done reaches Finished from either state, so a stray finished trigger shows.
                region.CreateTransition("done", this.Working, this.Done, finished);
                region.CreateTransition("doneIdle", idle, this.Done, finished);
                // Lets a test on another thread wait until Finished is entered.
                finished.ExecuteEnter += (s, e) => this.FinishedEntered.Set();
            }
        }

        private class LineListener : TraceListener
        {
            public readonly List<string> Lines = new List<string>();

            /// <summary>
            /// Left empty, so only whole lines are collected.
            /// </summary>
            public override void Write(string message)
            {
            }

            public override void WriteLine(string message)
            {
                // Locked so lines added from different threads do not corrupt the list.
                lock (this.Lines)
                {
                    this.Lines.Add(message);
                }
            }
        }
    }
}
