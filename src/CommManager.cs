/*
 * Runs USB traffic on a worker thread. Callers post request messages into either an unbounded user
 * queue or a bounded scheduled queue. The thread sends them one at a time, user messages first,
 * and raises one of four events with each answered request. It sleeps until PostMessage,
 * CheckConnection or Stop signals it, and Start must be called before anything is sent. When an
 * exchange fails, the link is reset and that message is dropped.
 */
using WIO.Comm;
using WIO.Helpers;
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace WIO
{
    public class CommManager
    {
        public enum MsgPriority
        {
            Scheduled = 0,
            User = 1
        };

        /// <summary>
        /// PostMessage empties the scheduled queue once it holds more than this many messages.
        /// </summary>
        private const byte MAX_SCHEDULED_MSGS = 5;

        #region Interface can register these for notification
        public event EventHandler<ImageControllerDataArgs> NewImageControllerData;

        public event EventHandler<ModuleDataArgs> NewModuleData;

        public event EventHandler<ModuleConfigDataArgs> NewModuleConfigData;

        public event EventHandler<ModuleStatusDataArgs> NewModuleStatusData;

        #endregion

        #region Private members

        private WorkerThread _workerThread;

        private USB _usb;

        private ManualResetEvent _usbEvent;

        private ConcurrentQueue<Message> _userMsgs;

        private ConcurrentQueue<Message> _scheduledMsgs;

        #endregion

        #region API

        public CommManager()
        {
            _usb = new USB();
            _userMsgs = new ConcurrentQueue<Message>();
            _scheduledMsgs = new ConcurrentQueue<Message>();
            _workerThread = new WorkerThread(Update);
            _usbEvent = new ManualResetEvent(false);
        }

        public void Start()
        {
            _workerThread.Start();
        }

        public void Stop()
        {
            _workerThread.Stop();
        }

        /// <summary>
        /// When the scheduled queue already holds 6 or more messages, all of them are discarded
        /// before the new one is added. This keeps it at 6 at most: posting onto 6 leaves a queue
        /// of one. User messages are never discarded here. Either way the worker is woken.
        /// </summary>
        public void PostMessage(Message message, MsgPriority priority = MsgPriority.Scheduled)
        {
            if (priority == MsgPriority.Scheduled)
            {
                if (_scheduledMsgs.Count > MAX_SCHEDULED_MSGS)
                {
                    Message result;
                    while (_scheduledMsgs.TryDequeue(out result))
                    {
                        //Do nothing
                    }

                    Console.WriteLine("Discarded scheduled queue");
                }

                _scheduledMsgs.Enqueue(message);
            }
            else if (priority == MsgPriority.User)
            {
                _userMsgs.Enqueue(message);
            }

            _usbEvent.Set();
        }

        /// <summary>
        /// Drops every queued message of the given priority without waking the worker.
        /// </summary>
        public void ClearMessages(MsgPriority priority)
        {
            if (priority == MsgPriority.Scheduled)
            {
                Message result;
                while (_scheduledMsgs.TryDequeue(out result))
                {
                    //Do nothing
                }
            }
            else if (priority == MsgPriority.User)
            {
                Message result;
                while (_userMsgs.TryDequeue(out result))
                {
                    //Do nothing
                }
            }
        }

        /// <summary>
        /// Wakes the worker so that it polls the adapter and raises the connected event if present,
        /// even with nothing queued.
        /// </summary>
        public void CheckConnection()
        {
            _usbEvent.Set();
        }

        #endregion

        #region CommManager Thread

        /// <summary>
        /// Worker loop: each pass checks the adapter, then drains both queues while connected, then
        /// sleeps until signalled.
        /// </summary>
        private void Update()
        {
            WaitHandle[] waitHandles = { _workerThread._stopEvent, _usbEvent };

            var stop = false;

            while (!stop)
            {
                // The reset happens before draining, so a post arriving during the drain sets the
                // event again and the following wait returns at once instead of stranding that
                // message.
                _usbEvent.Reset();

                //Priority given to messages already in communications queue
                if (_usb.IsConnected())
                {
                    KickUIConnection();

                    Message message;
                    while ((message = GetPostedMessage()) != null)
                    {
                        // Connect is retried for each message; if it still fails, the dequeued
                        // message is skipped.
                        if (!_usb.IsReady())
                        {
                            _usb.Connect();
                        }

                        if (_usb.IsReady())
                        {
                            KickUIConnection();

                            if (_usb.HandleMessage(message))
                            {
                                DispatchMessage(message);
                            }
                            else
                            {
                                // On a failed exchange the adapter is reset and reconnected; the
                                // message is neither retried nor dispatched.
                                _usb.Disconnect();
                                _usb.Connect();
                            }
                        }
                    }
                }

                // WaitAny returns the lowest signalled index, so a stop request wins over a
                // pending USB signal.
                stop = WaitHandle.WaitAny(waitHandles) == 0;
            }
        }

        private void KickUIConnection()
        {
            NewImageControllerData.SafeInvoke(this, new ConnectedDataArgs(true));
        }

        private void DispatchMessage(Message message)
        {
            // Each command ID is paired with its request type; a message with any other command
            // raises no event.
            switch ((Command)message.GetCommandID())
            {
                case Command.CMD_IDENTITY:
                    NewImageControllerData.SafeInvoke(this, new IdentityDataArgs((IdentityRequest)message));
                    break;

                case Command.CMD_DIAGNOSTICS:
                    NewImageControllerData.SafeInvoke(this, new DiagnosticsDataArgs((DiagnosticsRequest)message));
                    break;

                case Command.CMD_MODULE_CONFIG:
                    NewModuleConfigData.SafeInvoke(this, new ModuleConfigDataArgs((ModuleConfigRequest)message));
                    break;

                case Command.CMD_IO:
                    NewModuleData.SafeInvoke(this, new ModuleDataArgs((ModuleIORequest)message));
                    break;

                case Command.CMD_MODULE_STATUS:
                    NewModuleStatusData.SafeInvoke(this, new ModuleStatusDataArgs((ModuleStatusRequest)message));
                    break;
            }
        }

        /// <summary>
        /// User messages take precedence; null means both queues are empty.
        /// </summary>
        private Message GetPostedMessage()
        {
            Message message = null;

            if (_userMsgs.TryDequeue(out message))
            {
                return message;
            }

            if (_scheduledMsgs.TryDequeue(out message))
            {
                return message;
            }

            return message;
        }

        #endregion
    }//EOC
}//EON
