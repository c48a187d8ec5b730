/*
 * Increments a count and dispatches OnCount only when the count exactly equals countTo, so calls
 * after that stay silent.
 */
using Sigtrap.Relays;

public class MELDEVO_Counter
{
   public int currentCount;
   public int countTo;

   public void Count()
   {
      currentCount++;
      if (currentCount == countTo)
      {
         OnCount?.Dispatch();
      }
   }

   public Relay OnCount = new Relay();
}
