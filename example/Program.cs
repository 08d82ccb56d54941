/*
 * Builds a door model whose Position region switches between Open and Closed, with a Bolt region
 * nested inside Closed that switches between Unlocked and Locked. It then starts the model and
 * feeds each command-line word in as a trigger. The opening transition's guard looks at the
 * model's current states when it runs, so a locked door refuses "open". Each step prints whether
 * the trigger was processed and the model's text.
 */
using System;
using System.Collections.Generic;

using Rendario.StateEngine;

namespace Example
{
    /// <summary>
    /// Builds a door that opens only when it is not locked, then fires the triggers named on
    /// the command line in turn.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Keyed by name so a command-line word finds the very Trigger instance the transitions
            // were built with.
            Dictionary<string, Trigger> triggers = new Dictionary<string, Trigger>();
            foreach (string name in new[] { "open", "close", "lock", "unlock" })
            {
                triggers[name] = new Trigger(name);
            }

            StateModel door = new StateModel("Door");
            StateRegion position = door.CreateRegion("Position");
            State open = position.CreateState("Open");
            State closed = position.CreateState("Closed");
            position.CreateInitTransition(closed);
            Transition opening = position.CreateTransition("opening", closed, triggers["open"], open);
            position.CreateTransition("closing", open, triggers["close"], closed);

            // Bolt lives inside Closed, so the lock only has a state while the door is closed.
            StateRegion bolt = closed.CreateRegion("Bolt");
            State unlocked = bolt.CreateState("Unlocked");
            State locked = bolt.CreateState("Locked");
            bolt.CreateInitTransition(unlocked);
            bolt.CreateTransition("locking", unlocked, triggers["lock"], locked);
            bolt.CreateTransition("unlocking", locked, triggers["unlock"], unlocked);

            // The guard is checked when "open" arrives; with Locked among the current states it
            // sets false and the door stays closed.
            opening.EvaluateGuard += (sender, e) => e.ConditionResult = !door.CurrentStates().Contains(locked);
            opening.Execute += (sender, e) => Console.WriteLine("  opening at step " + e.Value);

            door.Run();
            Console.WriteLine("start: " + door);
            for (int step = 0; step < args.Length; step++)
            {
                // A name the door does not know goes in as a null trigger.
                Trigger trigger;
                // TryGetValue sets trigger to null when the word is not in the dictionary.
                triggers.TryGetValue(args[step], out trigger);
                // The value is step + 1, so the first argument reports step 1; for example, "open"
                // alone prints "opening at step 1".
                bool processed = door.ProcessTrigger(trigger, new ExecuteEventArgs(step + 1));
                Console.WriteLine(args[step] + ": " + (processed ? "processed" : "not processed") + ", " + door);
            }
        }
    }
}
