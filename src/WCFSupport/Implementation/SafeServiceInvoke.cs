using System;
using System.ServiceModel;

namespace Milarex.Libraries.WCFSupport
{
    /// <summary>
    /// A utility class to encapsulate safe invocations of callbacks. This is to limit the possible
    /// errors that could occur should a client related error occur.
    /// </summary>
    public static class SafeServiceInvoke
    {
        /// <summary>
        /// Invokes an actions without raising client related exceptions.
        /// </summary>
        /// <param name="method">The action to invoke.</param>
        public static void Invoke(Action method)
        {
            // Only CommunicationException and disposal of the service channel are swallowed; every
            // other exception reaches the caller.
            try
            {
                method.Invoke();
            }
            catch (CommunicationException)
            {
                // Communication failed so nothing to do.
            }
            catch (ObjectDisposedException ex)
            {
                // Matched on the exact ObjectName text, so any other disposed object is rethrown.
                if (ex.ObjectName != "System.ServiceModel.Channels.ServiceChannel")
                    throw;
                // Ignore if the object disposed is the service channel.
            }
        }

        /// <summary>
        /// Invokes an actions without raising client related exceptions.
        /// </summary>
        /// <param name="method">The function to invoke.</param>
        /// <param name="defaultValue">The value to return if there was a communication exception.</param>
        /// <typeparam name="T">Type of the return value of the function.</typeparam>
        /// <returns>The value of the function invoked, or defaultValue in the case of a
        /// communication exception.</returns>
        public static T Invoke<T>(Func<T> method, T defaultValue = default(T))
        {
            // On a swallowed failure defaultValue is returned, which is null for reference types
            // unless given.
            try
            {
                return method.Invoke();
            }
            catch (CommunicationException)
            {
                // Communication failed so return default.
                return defaultValue;
            }
            catch (ObjectDisposedException ex)
            {
                if (ex.ObjectName != "System.ServiceModel.Channels.ServiceChannel")
                    throw;
                // Ignore if the object disposed is the service channel.
                return defaultValue;
            }
        }
    }
}
