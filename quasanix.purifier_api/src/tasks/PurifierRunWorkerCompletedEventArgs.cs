using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace quasanix.purifier_api.tasks
{
    /// <summary>
    /// The completion of a worker, with the named values the job added for its completion handlers
    /// (Worker.AddRunWorkerCompletedEventArgsParameters).
    /// </summary>
    public class PurifierRunWorkerCompletedEventArgs : RunWorkerCompletedEventArgs
    {
        private readonly Dictionary<string, object> parameters_;

        public PurifierRunWorkerCompletedEventArgs(object result, Exception error, bool cancelled, Dictionary<string, object> parameters)
            : base(result, error, cancelled)
        {
            parameters_ = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters);
        }

        /// <summary>The flag of that name; null when there is none.</summary>
        public bool? TryGetParameterValueBool(string name)
        {
            bool value;
            return TryGetParameterValue(name, out value) ? value : (bool?)null;
        }

        /// <summary>The value of that name when there is one of type T.</summary>
        public bool TryGetParameterValue<T>(string name, out T value)
        {
            object o;
            if (name != null && parameters_.TryGetValue(name, out o) && (o is T || o == null && default(T) == null))
            {
                value = (T)o;
                return true;
            }
            value = default(T);
            return false;
        }
    }
}
