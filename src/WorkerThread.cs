/*
 * Runs one supplied delegate on a single background thread and coordinates its shutdown through
 * the public _stopEvent, which the controlling code sets and the work function is expected to
 * poll. Start must come first and spins until the thread has started. Stop signals and then waits
 * without limit, while ForceStop signals, waits 50 ms and then aborts. Because the thread is a
 * background thread, a work function still running at application exit does not keep the process
 * alive.
 */
using System;
using System.Threading;

namespace WIO
{
    // A worker thread for low-priority tasks. Useful especially if they can block, like 
    // talking with a device over the USB and wait for some response.

    public class WorkerThread
    {
        /// <summary>
        /// The delegate takes no arguments and returns nothing, so any input or output must be
        /// captured by the closure passed to the constructor.
        /// </summary>
        public delegate void WorkFunction();


        // Worker code that will execute in a seprate thread.
        private readonly WorkFunction _workFunction;

        // Thread object used to start and stop the thread.
        private Thread _thread;

        // Event that is used to signal the thread to stop.
        public ManualResetEvent _stopEvent = new ManualResetEvent(false);


        // Constructor.
        public WorkerThread(WorkFunction workFunction)
        {
            // Set the worker function.
            this._workFunction = workFunction;

            // Create the thread object.
            this._thread = new Thread(DoWork);

            // Mark the thread as using a background thread so that it is auto-killed when the main app is closed.
            // In general worker threads should be stoped manually via Stop, yet as the WOrker threads are low-prio
            // this is simplest way to ensure responsiveness.
            this._thread.IsBackground = true;

            // Give the thread a readable name for debugging purposes.
            this._thread.Name = "Worker Thread";
        }
        

        // The work that is run on the worker thread.
        private void DoWork()
        {
            this._workFunction();
        }

        // Starts the thread.
        public void Start()
        {
            // IsAlive is true from start until the work function returns, so a second Start during
            // that time only writes to standard error and returns without throwing.
            if (this._thread.IsAlive)
            {
                // Print an error message if the user tried to start the thread when it is already running.
                Console.Error.WriteLine("Error - _thread already started.");
                return;
            }
            
            // Clear the event in preparation to restart the thread.
            this._stopEvent.Reset();

            // A thread that has run cannot be started again, so a restart runs on a new one.
            if ((this._thread.ThreadState & ThreadState.Unstarted) == 0)
            {
                this._thread = new Thread(DoWork) { IsBackground = true, Name = this._thread.Name };
            }

            // Start the thread.
            this._thread.Start();

            // Block untill the thread has started (or already run its work) before returning.
            do
            {
            } while (!_thread.IsAlive && (_thread.ThreadState & ThreadState.Stopped) == 0);
        }

        // Requests the thread to stop and waits for the thread to stop.
        public void Stop()
        {
            // Stop returns only once the work function has returned, so a work function that never
            // checks _stopEvent makes this call block forever.
            this.RequestStop();
            this.Join();
        }

        // Forces the thread to stop and waits for the thread to stop.
        // Returns without modifying the state if the thread is not running.
        public void ForceStop()
        {
            // Signalling first gives a cooperating work function the 50 ms Join window below to
            // exit on its own.
            this.RequestStop();

            if (this._thread == null)
                return;

            // The thread is a background thread, so ignore the Background flag when checking its state.
            ThreadState state = this._thread.ThreadState & ~ThreadState.Background;
            // Example: a running background thread reports Running | Background, which the mask
            // above reduces to Running; an unstarted or already finished thread returns here
            // without aborting.
            if (state != ThreadState.Running && state != ThreadState.WaitSleepJoin)
                return;

            // Give the thread some time to handle the stop request.
            if (this._thread.Join(50) == false)
            {
                // This statement will cause a ThreadAbortException to be thrown on the worker thread at
                // an unspecified location. Calling Abort() ensures that the thread will be stopped.
                try
                {
                    this._thread.Abort();
                    // Printed only when Abort did not throw.
                    Console.WriteLine("Thread aborted.");
                }
                catch (System.Threading.ThreadStateException) { } // ignore exception
            }
        }

        // Requests the thread to stop. The thread should check the this._stopEvent.WaitOne(0)
        // to check slignals that indicate that it should stop.
        public void RequestStop()
        {
            // Signal the thread to stop.
            this._stopEvent.Set();
        }

        // Blocks until the thread has stopped.
        public void Join()
        {
            // Wait infinitely untill the thread has stopped.
            this._thread.Join();
        }
    }
}
