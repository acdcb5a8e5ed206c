using System;

namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
   /// <summary>
   /// Event arguments carrying a retention time
   /// </summary>
   public class RetentionTimeEventArgs : EventArgs
      {
      /// <summary>
      /// Creates the event arguments for the given retention time
      /// </summary>
      /// <param name="retentionTime"></param>
      public RetentionTimeEventArgs(double retentionTime)
         {
         m_retentionTime = retentionTime;
         }

      /// <summary>
      /// The retention time
      /// </summary>
      public double RetentionTime
         {
         get { return m_retentionTime; }
         }

      /// <summary>
      /// Immutable after construction, so handlers all see the same value.
      /// </summary>
      private readonly double m_retentionTime;
      }
}
