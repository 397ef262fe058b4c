/*
 * Runs one background STA thread that keeps a scanner connection alive and feeds it queued
 * commands. Callers share the command list, locked on itself, and a shutdown event with this
 * class. On each poll the thread does one of two things: it detects and connects the scanner, with
 * backing-off retries, or it checks the scanner is still active and runs at most one queued
 * CommandItem through SciWorker. Start must be called before Join. Setting the shutdown event ends
 * the loop, disconnects the scanner and lets Join return.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using QUARORO.Sci.Log;

namespace QUARORO.Sci.Man
{
    internal class CommandThread : IDisposable
    {
        private const string TRACENAME = "MANAGER - COMMAND_THREAD - ";
        private readonly List<CommandItem> _commandQueue;

        private readonly LogWriter _loggerControl = null;
        private readonly ManualResetEvent _thisThreadInitializedSignal;
        /// <summary>
        /// Holds only the shutdown event, so WaitAny returns 0 on shutdown and WaitTimeout
        /// otherwise.
        /// </summary>
        private readonly WaitHandle[] _waitHandles;
        private readonly SciWorker _sciWorker = null;
        private Thread _thisThread;
        private bool _suspend = false;

        internal CommandThread(ref LogWriter loggercontrol, ref ManualResetEvent shutdownsignal, ref List<CommandItem> commandqueue, ref SciWorker scannerworker)
        {
            _loggerControl = loggercontrol;
            try
            {
                _loggerControl.Trace(TRACENAME + "Constructor for " + _loggerControl.Source);
                _thisThreadInitializedSignal = new ManualResetEvent(false);
                _sciWorker = scannerworker;
                _commandQueue = commandqueue;
                _waitHandles = new WaitHandle[1];
                _waitHandles[0] = shutdownsignal;
            }
            catch (Exception eX)
            {
                throw new Exception("MANAGER - COMMAND_THREAD - Failed to initialized." + Environment.NewLine + eX.Message, eX);
            }
        }

        /// <summary>
        /// The flag is read only at the top of each poll, so a change takes effect on the next
        /// loop. The setter also blocks the caller for 100 ms.
        /// </summary>
        internal Boolean Suspend
        {
            set
            {
                _suspend = value;
                Thread.Sleep(100);
                _loggerControl.Trace(TRACENAME + "Suspend: " + _suspend);
            }
        }

        void IDisposable.Dispose()
        {
            _loggerControl.LogInformation(TRACENAME + Thread.CurrentThread.Name + " Dispose");
            _thisThreadInitializedSignal.Close();
        }

        /// <summary>
        /// Blocks until the new thread signals that it has entered its loop, so the thread is
        /// running when Start returns.
        /// </summary>
        internal void Start(string threadname)
        {
            _loggerControl.Trace(TRACENAME + threadname + " Starting up");
            _thisThreadInitializedSignal.Reset();
            _thisThread = new Thread(ExecuteCommandsForever);
            _thisThread.Name = threadname;
            _thisThread.SetApartmentState(ApartmentState.STA);
            _thisThread.Start();
            _thisThreadInitializedSignal.WaitOne();
            _loggerControl.Trace(TRACENAME + threadname + " Start complete");
        }

        internal bool IsAlive()
        {
            if (_thisThread != null) return _thisThread.IsAlive;
            return false;
        }

        /// <summary>
        /// Any exception, including one from calling this before Start, is swallowed.
        /// </summary>
        internal void Join()
        {
            try
            {
                _thisThread.Join();
                _loggerControl.Trace(TRACENAME + " Join success");
            }
            catch
            {
            }
        }

        private void ExecuteCommandsForever()
        {
            // Poll interval: 2000 ms while searching or suspended, and 200 ms once connected, so
            // queued commands are picked up quickly.
            var loopms = 2000;
            _loggerControl.Trace(TRACENAME + Thread.CurrentThread.Name + " ExecuteCommandsForever - poll every " + loopms + " ms");
            _thisThreadInitializedSignal.Set();

            try
            {
                bool attemptdetection = false;
                int reattempt = 0;
                while (true)
                {
                    if (_suspend)
                    {
                        _loggerControl.Trace(TRACENAME + Thread.CurrentThread.Name + " ExecuteCommandsForever - suspended.");
                        _loggerControl.LogTrace();
                        // A shutdown while suspended still ends the loop.
                        if (WaitHandle.WaitAny(_waitHandles, loopms) != WaitHandle.WaitTimeout) break;
                        loopms = 2000;
                        continue;
                    }

                    // Doubles as the poll delay. A timeout means no shutdown was requested, so one
                    // round of work runs.
                    int eventNumber = WaitHandle.WaitAny(_waitHandles, loopms);
                    if (eventNumber != WaitHandle.WaitTimeout) break;

                    if (_sciWorker.IsConnected)
                    {
                        // If the scanner has stopped responding, the thread disconnects and drops
                        // every queued command, so the next rounds go back to detection.
                        if (_sciWorker.VerifyScannerActive()) ProcessCommand();
                        else
                        {
                            _sciWorker.Disconnect();
                            lock (_commandQueue) { _commandQueue.Clear(); }
                        }
                    }
                    else
                    {
                        // reattempt counts detections that have not yet led to a connect.
                        // AttemptConnect thins out the tries as the count grows. The count resets
                        // on success or when the scanner is no longer detected.
                        if (_sciWorker.VerifyScannerDetected(ref attemptdetection))
                        {
                            reattempt++;
                            if (AttemptConnect(reattempt))
                            {
                                if (_sciWorker.Connect())
                                {
                                    attemptdetection = false;
                                    reattempt = 0;
                                    loopms = 200;
                                }
                            }
                        }
                        else
                        {
                            reattempt = 0;
                            loopms = 2000;
                        }
                    }
                }

                // Reached only through a shutdown break; closes a live connection before the
                // thread ends.
                if (_sciWorker.IsConnected) _sciWorker.Disconnect();
            }
            catch (Exception eX)
            {
                _loggerControl.EventLogError(TRACENAME + Thread.CurrentThread.Name + " EXCEPTION " + eX.Message);
            }
            finally
            {
                _loggerControl.EventLogInformation(TRACENAME + Thread.CurrentThread.Name + " terminated. Service MUST be restarted.");
                // Set again on exit, so nothing waiting on this event stays blocked after the
                // thread ends.
                _thisThreadInitializedSignal.Set();
            }
        }

        /// <summary>
        /// Backs off reconnect tries. Counts 1-9 always try, 10-99 try only on every tenth count
        /// (10, 20...), 100-999 on every hundredth, and from 1000 on every thousandth. At a 2000 ms
        /// poll, count 150 waits until count 200, about 100 s later.
        /// </summary>
        private bool AttemptConnect(int loopcount)
        {
            if (loopcount < 10) return true;
            if (loopcount < 100) return (loopcount % 10) == 0;
            if (loopcount < 1000) return (loopcount % 100) == 0;
            return (loopcount % 1000) == 0;
        }

        private void ProcessCommand()
        {
            CommandItem item = null;
            try
            {
                // Takes the oldest item under the lock but runs it outside, so other threads can
                // enqueue while a command is executing.
                lock (_commandQueue)
                {
                    if (_commandQueue.Count > 0)
                    {
                        item = _commandQueue[0];
                        _commandQueue.RemoveAt(0);
                    }
                }

                if (item != null) _sciWorker.ProcessCommandItem(ref item);
            }
            catch (Exception eX)
            {
                // On failure the exception is stored on the item and its Signal is set, so the
                // waiting caller wakes instead of waiting forever.
                _loggerControl.EventLogWarning(200, TRACENAME + Thread.CurrentThread.Name + " ProcessCommand - " + eX.Message);
                if (item != null)
                {
                    item.CommandException = eX;
                    item.Signal.Set();
                }
            }
        }
    }
}
