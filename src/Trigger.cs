namespace Rendario.StateEngine
{
   /// <summary>
   /// Triggers are matched by reference, never by name, so the same instance must be used to define
   /// and to fire a transition.
   /// </summary>
   public class Trigger
    {
       /// <summary>
       /// Shared by every region's init transition; it is matched by reference, so a different
       /// Trigger named "initialize" does not match it.
       /// </summary>
       public static readonly Trigger InitializeTrigger = new Trigger("initialize");

       private string name;

       /// <summary>
       /// Return the name of the trigger.
       /// </summary>
       public string Name
       {
           get { return name; }
       }

       /// <summary>
       /// Default constructor that doesn't default to any value.
       /// </summary>
       /// <param name="name">The name of the trigger.</param>
       public Trigger(string name)
       {
           this.name = name;
       }
    }
}
