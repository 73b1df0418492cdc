using System;
using RemoteModel.Exceptions;

namespace RemoteModel.ServiceFaultConfiguration
{
    /// <summary>
    /// Turns the error a RemoteModel operation finished with into the resource key of its description.
    /// </summary>
    public static class RemoteModelExceptionToDescriptionConverter
    {
        /// <summary>
        /// A timeout gives ERR_TIMEOUT; any other error (the lost link a Disconnected finish carries)
        /// gives E_COMMSFAULT.
        /// </summary>
        public static string GetDescription(Exception e)
        {
            if (e is TimeoutRemoteModelException)
                return "ERR_TIMEOUT";
            return "E_COMMSFAULT";
        }
    }
}
