using System;
using System.Threading;
using quasanix.purifier_api.errors;

namespace quasanix.purifier_api.Utils
{
    /// <summary>
    /// Runs a function with its arguments on a background thread of its own, so the caller can
    /// poll IsFinished (and give up waiting) and then read Result. An exception of the function is
    /// recorded in ErrorHandler when one is set; Result is then the default value. The thread can be
    /// set to STA before Start and joined (ThreadBase); RunThread runs the function on the calling
    /// thread instead.
    /// </summary>
    public class RunOnThread<T> : ThreadBase
    {
        private readonly Func<object[], T> function_;
        private readonly object[] arguments_;
        private volatile bool finished_;
        private T result_;

        public RunOnThread(Func<object[], T> function, params object[] arguments)
        {
            if (function == null)
                throw new ArgumentNullException("function");
            function_ = function;
            arguments_ = arguments ?? new object[0];
        }

        public ErrorHandler ErrorHandler { get; set; }

        public bool IsFinished
        {
            get { return finished_; }
        }

        public T Result
        {
            get { return result_; }
        }

        public override void Start()
        {
            thread_.IsBackground = true;
            thread_.Name = "RunOnThread";
            base.Start();
        }

        public override void RunThread()
        {
            try
            {
                result_ = function_(arguments_);
            }
            catch (Exception e)
            {
                if (ErrorHandler != null)
                {
                    PurifierApiInternalException pe = e.ToPurifierException();
                    ErrorHandler.addError(pe.ErrorCode, pe.Message);
                }
            }
            finally
            {
                finished_ = true;
            }
        }
    }

    /// <summary>
    /// Hands out the numbers lo, lo+1, ... hi one at a time to any number of threads, each number
    /// once.
    /// </summary>
    public class SynchronisedRange
    {
        private readonly int hi_;
        private int next_;

        public SynchronisedRange(int lo, int hi)
        {
            next_ = lo - 1;
            hi_ = hi;
        }

        /// <summary>False when every number has been handed out.</summary>
        public bool TryGetNextIndex(out int index)
        {
            int candidate = Interlocked.Increment(ref next_);
            if (candidate > hi_)
            {
                index = -1;
                return false;
            }
            index = candidate;
            return true;
        }
    }
}
