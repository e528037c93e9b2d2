using System;
using System.Diagnostics;
using System.Reflection;
using Vector.OBVETEC.WaveformEditor.Model.Curve;
using Vector.OBVETEC.WaveformEditor.Model.Segments;

namespace Vector.OBVETEC.WaveformEditor.Model
{
    // BEGIN MANUAL CODE SECTION 0 [USING DIRECTIVES SECTION]
    // END MANUAL CODE SECTION 0 [USING DIRECTIVES SECTION]

    /// <summary>
    /// Utility class for calling event listeners.
    /// Allows us to catch exceptions thrown by event handlers.
    /// </summary>
    public static class EventSupport
    {
        /// <summary>
        /// Sends an event to all listeners.
        /// </summary>
        /// <param name="del">The delegate to a listener. Must not be null!</param>
        /// <param name="sender">The arg 0 of the event handler.</param>
        /// <param name="args">The arg 1 of the event handler.</param>
        public static void FireEvent(Delegate del, object sender, EventArgs args)
        {
            if (del != null)
            {
                FireEvent(del, new[] { sender, args });
            }
        }

        /// <summary>
        /// Sends an event to all listeners.
        /// </summary>
        /// <param name="del">The delegate to a listener. Must not be null!</param>
        /// <param name="args">All arguments to the event.</param>
        internal static void FireEvent(Delegate del, params object[] args)
        {
            // Each listener is invoked on its own, so an exception in one is swallowed and the
            // rest still receive the event.
            if (del == null) return;

            Delegate[] clients = del.GetInvocationList();
            foreach (Delegate sink in clients)
            {
                try
                {
                    // DynamicInvoke wraps a handler's exception in a TargetInvocationException.
                    // Any other exception, such as an argument mismatch, is caught by the general
                    // handler.
                    sink.DynamicInvoke(args);
                }
                catch (TargetInvocationException) // ignore listener exceptions
                {                    
                }
                catch (Exception)
                {
                }
            }
        }


        /// <param name="sender">Expecting the event sender.</param>
        /// <param name="sink">Expecting the event sink.</param>
        /// <param name="e">The exception.</param>
        [Conditional("DEBUG")]
        static void LogException(object sender, Delegate sink, Exception e)
        {
        }
        // BEGIN MANUAL CODE SECTION 1 [MEMBER SECTION]
        // END MANUAL CODE SECTION 1 [MEMBER SECTION]
    }
}
