using System;
using System.Threading;
using System.Diagnostics;

namespace Telerik.Cms.Engine.Trackback
{
    /// <summary>
    /// This class is intented to allow asynchronous execution of delegates.
    /// Use this class when you don't want to wait for the delegate to finish.
    /// </summary>
    public class AsyncHelper
    {
        #region Members
        private class TargetInfo
        {
            internal readonly Delegate Target;
            internal readonly object[] Args;

            internal TargetInfo(Delegate d, object[] args)
            {
                Target = d; Args = args;
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// This method will execute the delege only once.
        /// </summary>
        /// <param name="d">The delegate to execute.</param>
        /// <param name="args">The arguments passed to the delegate.</param>
        public static void FireAndForget(Delegate d, params object[] args)
        {
            // Runs on a pool thread; the caller gets no result and no exception.
            ThreadPool.QueueUserWorkItem(dynamicInvokeShim, new TargetInfo(d, args));
        }

        private static WaitCallback dynamicInvokeShim = new WaitCallback(DynamicInvokeShim);

        private static void DynamicInvokeShim(object o)
        {
            try
            {
                TargetInfo info = (TargetInfo)o;
                info.Target.DynamicInvoke(info.Args);
            }
            catch (Exception e)
            {
                // Exceptions are only written to the trace, so a failing delegate does not crash
                // the worker thread.
                Trace.WriteLine(e.ToString());
            }
        }
        #endregion
    }
}
