/*
 * Coordinates one claiming user's access to a scanner worker. Each public call validates the user
 * id, the claim, the connection and often the worker state, then queues a CommandItem for a
 * background CommandThread or reads a worker property directly. Results are returned as strings,
 * either "Success", a value, or an exception message, so errors never escape to the caller. The
 * command list is shared with the command thread and every access to it here is under a lock on
 * the list. The stop signal is shared with the worker and the shutdown signal with the command
 * thread, so Shutdown or Dispose must set both before joining the thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace QUARORO.Sci.Man
{
    public class WelleNex : IDisposable
    {
        private const string TRACENAME = "MANAGER - ";

        /// <summary>
        /// Logger for this manager's own calls; the worker gets the separate worker logger passed
        /// to the constructor.
        /// </summary>
        private QUARORO.Sci.Log.LogWriter _loggerControl = null;
        private SciWorker _sciWorker = null;
        private CommandThread _commandThread = null;
        /// <summary>
        /// Pending commands shared with the command thread; always locked on the list itself before
        /// being read or changed here.
        /// </summary>
        private List<CommandItem> _commandQueue;
        private ManualResetEvent _signalShutDown;
        /// <summary>
        /// Passed to the worker; setting it asks the worker to end its current operation.
        /// </summary>
        private ManualResetEvent _signalStop;
        /// <summary>
        /// Id of the user holding the claim; empty means unclaimed, and ValidateConnected clears it
        /// when the connection drops or is re-established.
        /// </summary>
        private string _userId = string.Empty;
        private bool _suspend = false;


        /// <summary>
        /// Setup order matters: the response queue and both signals must exist before the worker
        /// and command thread are built, because those receive the signals by reference.
        /// </summary>
        public WelleNex(ref QUARORO.Sci.Log.LogWriter loggercontrol, ref QUARORO.Sci.Log.LogWriter workerlogger, ref QUARORO.Scanner.IScannerDevice scannerdevice)
        {
            _loggerControl = loggercontrol;

            _loggerControl.Trace(TRACENAME + "Constructor");

            // If construction fails partway, the exception is logged and passed on.
            try
            {
                //create response queue
                SciMessageQueue.Create();
                _loggerControl.Trace(TRACENAME + " Created response queue");

                _signalShutDown = new ManualResetEvent(false);
                _signalStop = new ManualResetEvent(false);
                // The worker shares the stop signal, so StopProcessing and Shutdown can interrupt
                // it from this class.
                _sciWorker = new SciWorker(ref workerlogger, ref _signalStop, ref scannerdevice);
                // Initial capacity of 10 only presizes the list; it does not limit how many
                // commands can be queued.
                _commandQueue = new List<CommandItem>(10);

                // Started last so the thread gets fully built queue, signal and worker references.
                StartCommandThread();
            }
            catch (Exception ex)
            {
                _loggerControl.LogError(150, TRACENAME + "Failed to initialize" + Environment.NewLine +
                    _loggerControl.FormatException(ex));
                // Rethrows after logging so a half-built manager is not handed back to the caller.
                throw;
            }
        }

        public bool Suspend
        {
            set
            {
                _suspend = value;
                _loggerControl.Trace(TRACENAME + "Suspend: " + _suspend.ToString());

                // Suspending first aborts any running work with a blocking abort, so the worker
                // has handled the abort before the command thread is told to suspend.
                if (_suspend)
                {
                    AbortProcessing(true);
                }
                _commandThread.Suspend = _suspend;
            }
        }


        /// <summary>
        /// Takes or renews the claim for a user. Claiming again with the same id is allowed and
        /// keeps the existing baseline; a different id while claimed fails with "Already Claimed".
        /// </summary>
        public string Claim(string userid)
        {
            _loggerControl.ClearTrace();
            _loggerControl.Trace(TRACENAME + "Claim(userid: " + userid + ")");

            string response = "Success";
            try
            {
                ValidateUserId(userid);

                ValidateAllowClaim(userid);

                // Cleared before ValidateConnected so that a reconnection flag left from an
                // earlier session does not make the claim itself fail with "Reconnected".
                _sciWorker.IsReconnected = false;
                ValidateConnected();

                // Computed before _userId is overwritten: true only when the same non-blank user
                // claims again, e.g. "u1" reclaiming after "u1" held it.
                bool useExistingBaseline = (!string.IsNullOrWhiteSpace(_userId) && _userId == userid);

                _userId = userid;
                lock (_commandQueue)
                {
                    // Drops any commands queued by a previous session before new work can start.
                    _commandQueue.Clear();
                }

                _loggerControl.Trace(TRACENAME + "Claim - Scanner Information" 
                    + Environment.NewLine + _sciWorker.ScannerDetailXml);

                //throw stop or baseline if busy
                if (_sciWorker.State.Equals("Busy"))
                {
                    //stop operation
                    AbortProcessing(true);

                    //clear response data
                    _loggerControl.Trace(TRACENAME + "Claim - Busy - Purge all response data");
                    // Responses from the aborted operation are discarded so the new claimant does
                    // not read them.
                    SciMessageQueue.Purge();
                }

                // The state is read again here because the abort above may have moved the worker
                // to Idle or Error.
                if (_sciWorker.State.Equals("Error"))
                {
                    //stay in Error to allow retrieving error details
                }
                else if (_sciWorker.State.Equals("Idle"))
                {
                    // use the existing baseline capacitance if reconnected with same userid id
                    if (useExistingBaseline == false)
                    {
                        // A new claimant, or a first claim, starts without the old baseline and
                        // with an empty response queue.
                        _sciWorker.ResetBaselineXml();  // Setting to null will force recalibration

                        //clear response data
                        SciMessageQueue.Purge();
                    }
                }
            }
            catch (Exception ex)
            {
                _loggerControl.LogWarning(170, TRACENAME + "EXCEPTION: " + ex.Message);
                response = ex.Message;
            }

            // Trace id 170 groups claim traces; 180 and 190 below do the same for other calls.
            _loggerControl.LogTrace(170);

            return response;
        }
        
        /// <summary>
        /// Sends the baseline operation as a blocking command straight to ProcessCommand, skipping
        /// SendCommand's abort and stop checks, which only apply to CompleteOperation commands
        /// anyway.
        /// </summary>
        public string SetBaselineOperationXml(string userid, string baselineoperationxml)
        {
            _loggerControl.ClearTrace();
            _loggerControl.Trace(TRACENAME + "SetBaselineOperationXml(userid: " + userid + ")" 
                + Environment.NewLine +  baselineoperationxml);

            string response = "Success";
            try
            {
                ValidateUserId(userid);

                ValidateClaim(userid);

                ValidateConnected();

                // Baseline requests are refused while the worker is Busy, and in Error only abort
                // or acknowledge passes.
                ValidateState(CommandType.BaselineOperation, 0, true);

                CommandItem command = new CommandItem();
                command.CommandType = CommandType.BaselineOperation;
                command.CommandId = 0;
                command.Details = baselineoperationxml;
                // Blocking, so the caller gets the worker's real result or its exception message,
                // or a timeout after 20 seconds.
                command.Block = true;
                command.Signal = new ManualResetEvent(false);
                command.Signal.Reset();
                response = ProcessCommand(command);

                _loggerControl.Trace(TRACENAME + "SetBaselineOperationXml - " + response + " _userId = " + _userId);
            }
            catch (Exception ex)
            {
                _loggerControl.LogWarning(180, TRACENAME + "EXCEPTION: " + ex.Message);
                response = ex.Message;
            }


            _loggerControl.LogTrace(180);

            return response;
        }

        /// <summary>
        /// Ends the claim. Only the claiming user can release; the claim is cleared before any
        /// abort, so later calls by that user fail with "Not Claimed".
        /// </summary>
        public string Release(string userid)
        {
            _loggerControl.ClearTrace();
            _loggerControl.Trace(TRACENAME + "Release(userid: " + userid + ")");

            string response = "Success";
            try
            {
                ValidateUserId(userid);

                ValidateClaim(userid);
                
                _loggerControl.Trace(TRACENAME + "Release - Success _userId = " + _userId);
                _userId = string.Empty;

                //stop operation
                if (!_sciWorker.State.Equals("Idle"))
                {
                    // Non-blocking abort: the abort command is queued and Release returns without
                    // waiting for the worker.
                    AbortProcessing(false);
                }

                //clear response data
                _loggerControl.Trace(TRACENAME + "Release - Purge all response data");
                // Responses are purged whether or not an abort was needed, so the next claimant
                // starts empty.
                SciMessageQueue.Purge();
            }
            catch (Exception ex)
            {
                _loggerControl.LogWarning(190, TRACENAME + "EXCEPTION: " + ex.Message);
                response = ex.Message;
            }

            _loggerControl.LogTrace(190);

            return response;
        }

        /// <summary>
        /// Starts an operation without blocking: once queued, the caller gets "Success" before the
        /// worker has run it.
        /// </summary>
        public string StartOperation(string userid, StartType starttype, string startoperationxml)
        {
            _loggerControl.ClearTrace();
            _loggerControl.Trace(TRACENAME + "StartOperation(userid: " + userid + ", StartType: "
                + starttype.ToString() + ")" 
                + Environment.NewLine + startoperationxml);

            string response = "Success";
            try
            {
                ValidateUserId(userid);

                ValidateClaim(userid);

                ValidateConnected();

                ValidateState(CommandType.StartOperation, (int)starttype, false);

                // SendCommand catches its own exceptions and returns "Failed", so a queueing
                // failure shows up as "Failed" rather than as an exception message.
                response = SendCommand(CommandType.StartOperation, (int)starttype, startoperationxml, false);
            }
            catch (Exception ex)
            {
                _loggerControl.LogWarning(1, TRACENAME + "EXCEPTION: " + ex.Message);
                response = ex.Message;
            }

            // Trace id is 10 plus the start type's numeric value, e.g. a start type of 3 logs
            // under 13.
            _loggerControl.LogTrace((10 + (int)starttype));

            return response;
        }

        /// <summary>
        /// Completes, stops, aborts, acknowledges or decides on an operation depending on the
        /// CompleteType, always waiting for the outcome.
        /// </summary>
        public string CompleteOperation(string userid, CompleteType completetype, string completeoperationdetails)
        {
            _loggerControl.ClearTrace();
            _loggerControl.Trace(TRACENAME + "CompleteOperation(userid: " + userid + ", CompleteType: "
                + completetype.ToString() + ")"
                + Environment.NewLine + completeoperationdetails);

            string response = "Success";
            try
            {
                ValidateUserId(userid);

                ValidateClaim(userid);

                ValidateConnected();

                // State rules here depend on the complete type, e.g. a decision accept or reject
                // is refused while Idle.
                ValidateState(CommandType.CompleteOperation, (int)completetype, true);

                //always block to allow preprocessing of certain requests - failsafe
                response = SendCommand(CommandType.CompleteOperation, (int)completetype, completeoperationdetails, true);
            }
            catch (Exception ex)
            {
                _loggerControl.LogWarning(2, TRACENAME + "EXCEPTION: " + ex.Message);
                response = ex.Message;
            }

            // Trace id is twice (10 plus the complete type value), e.g. a complete type of 1 logs
            // under 22.
            _loggerControl.LogTrace(2*(10 + (int)completetype));

            return response;
        }

        /// <summary>
        /// Reads the worker's scanner details directly; no connection or state check is made, only
        /// the claim.
        /// </summary>
        public string GetScannerXml(string userid)
        {
            _loggerControl.ClearTrace();
            _loggerControl.Trace(TRACENAME + "GetScannerXml(userid: " + userid + ")");

            string response = "Success";
            try
            {
                ValidateUserId(userid);

                ValidateClaim(userid);

                response = _sciWorker.ScannerDetailXml;
            }
            catch (Exception ex)
            {
                _loggerControl.LogWarning(180, TRACENAME + "GetScannerXml - EXCEPTION: " + ex.Message);
                response = ex.Message;
            }

            _loggerControl.LogTrace(180);

            return response;
        }

        /// <summary>
        /// Returns the details of the started operation straight from the worker, again only after
        /// the claim checks.
        /// </summary>
        public string GetOperationXml(string userid)
        {
            _loggerControl.ClearTrace();
            _loggerControl.Trace(TRACENAME + "GetOperationXml(userid: " + userid + ")");

            string response = "Success";
            try
            {
                ValidateUserId(userid);

                ValidateClaim(userid);

                response = _sciWorker.StartOperationDetailXml;
            }
            catch (Exception ex)
            {
                _loggerControl.LogWarning(180, TRACENAME + "GetOperationXml - EXCEPTION: " + ex.Message);
                response = ex.Message;
            }

            _loggerControl.LogTrace(180);

            return response;
        }

        /// <summary>
        /// Pulls the next response from the shared response queue, optionally waiting up to 15
        /// seconds; with wait false the receive is called with 0 seconds.
        /// </summary>
        public string GetResponseXml(string userid, bool wait)
        {
            int waitseconds = 0;
            if (wait)
            {
                waitseconds = 15; //Setting the value to 15.  Any thing larger does not seem to work
            }

            // Entry is traced only for waiting calls, so frequent polling with wait false does not
            // fill the trace.
            if (waitseconds > 0)
            {
                _loggerControl.Trace(TRACENAME + "GetResponseXml(userid: " + userid + ", wait: " + wait.ToString() + ")"); 
            }

            string response = string.Empty;
            try
            {
                ValidateUserId(userid);

                ValidateClaim(userid);

                if (waitseconds > 0)
                {
                    _loggerControl.Trace(TRACENAME + "GetResponseXml(userid: " + userid + ", waitseconds: " + waitseconds.ToString() + ")"); 
                }
                response = SciMessageQueue.ReceiveMessage(waitseconds);
            }
            catch (Exception ex)
            {
                response = ex.Message;
            }
            finally
            {
                // Nothing is logged when no response came back; short responses under 20
                // characters are logged in full, longer ones only by length.
                if (response.Length > 0)
                {
                    if (response.Length < 20)
                    {
                        _loggerControl.Trace(TRACENAME + "GetResponseXml(userid: " + userid + ", wait: " 
                            + wait.ToString() + ") - response: " + response);
                    }
                    else
                    {
                        _loggerControl.Trace(TRACENAME + "GetResponseXml(userid: " + userid + ", wait: " 
                            + wait.ToString() + ") - response: " + response.Length + " bytes");
                    }
                    _loggerControl.LogTrace(180);
                }
            }

            return response;
        }


        /// <summary>
        /// Returns the worker state string such as "Idle", "Busy" or "Error", or the validation
        /// message when a check fails.
        /// </summary>
        public string GetState(string userid)
        {
            string response = string.Empty;
            try
            {
                ValidateUserId(userid);

                ValidateClaim(userid);

                // A lost or renewed connection clears the claim here, so the next call must claim
                // again.
                ValidateConnected();

                response = _sciWorker.State;
            }
            catch (Exception ex)
            {
                response = ex.Message;
            }
            finally
            {
                _loggerControl.Trace(TRACENAME + "GetState(userid: " + userid + ") - response: " +
                    response);
                _loggerControl.LogTrace();
            }

            return response;
        }

        /// <summary>
        /// Stops the worker, aborts any running operation if the worker is still connected, then
        /// disposes and waits for the command thread.
        /// </summary>
        public void Shutdown()
        {
            _loggerControl.Trace(TRACENAME + "Shutdown()");
            try
            {
                //set signal to stop thread wait
                _signalStop.Set();

                if (_sciWorker.IsConnected)
                {
                    // Non-blocking abort: the abort is only queued, and Dispose then signals and
                    // joins the thread.
                    if (!_sciWorker.State.Equals("Idle"))
                    {
                        //stop operation
                        AbortProcessing(false);
                    }
                }
                Dispose();
            }
            catch (Exception ex)
            {
                _loggerControl.LogWarning(150, TRACENAME + "EXCEPTION: " + ex.Message);
            }

            _loggerControl.LogTrace(150);
        }

        /// <summary>
        /// Explicit interface implementation, so IDisposable users and Shutdown share the private
        /// Dispose below.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose();
        }

        /// <summary>
        /// Sets the stop signal, sets the shutdown signal and clears the queue, each in its own try
        /// so that a failure in one step does not skip the others.
        /// </summary>
        private void Dispose()
        {
            try
            {
                if (_signalStop != null)
                {
                    _loggerControl.Trace(TRACENAME + "Set stop signal");
                    _signalStop.Set();
                }
            }
            catch { }

            try
            {
                if (_signalShutDown != null)
                {
                    _loggerControl.Trace(TRACENAME + "Set shutdown signal");
                    _signalShutDown.Set();
                }
            }
            catch { }

            try
            {
                if (_commandQueue != null)
                {
                    _loggerControl.Trace(TRACENAME + "Clear command queue");
                    lock (_commandQueue)
                    {
                        _commandQueue.Clear();
                    }
                }
            }
            catch { }


            //wait for thread to end 
            _commandThread.Join();
        }

        /// <summary>
        /// Builds the command thread around the shared logger, shutdown signal, queue and worker,
        /// then starts it if not yet running.
        /// </summary>
        private void StartCommandThread()
        {
            _commandThread = new CommandThread(ref _loggerControl, ref _signalShutDown, ref _commandQueue, ref _sciWorker);
            if (!_commandThread.IsAlive())
            {

                try
                {
                    // A start failure is logged and not rethrown, so the constructor still
                    // completes.
                    _commandThread.Start(_loggerControl.Source + "_commandThread");
                }
                catch (Exception ex)
                {
                    _loggerControl.LogError(150, TRACENAME + "StartCommandThread - Failed to start command thread - EXCEPTION: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Routes a command to the worker: aborts are handled at once on the caller's thread and
        /// are not queued as given; stops signal the worker and are then queued like any other
        /// command.
        /// </summary>
        private string SendCommand(CommandType commandtype, long commandid, string commanddetails, bool block)
        {
            _loggerControl.Trace(TRACENAME + "SendCommand(commandtype: " + commandtype.ToString()
                + ", commandid: " + commandid.ToString() + ", block: " + block.ToString() + ")");

            try
            {
                //figure out stop conditions and handle immediately
                //abort - clear command queue - purge result queue
                if (IsAbortOperation(commandtype, commandid))
                {
                    // AbortProcessing queues its own abort command, so the original command is not
                    // added again here.
                    AbortProcessing(block);

                    //clear response data
                    _loggerControl.Trace(TRACENAME + "AbortProcessing Purge all response data");
                    SciMessageQueue.Purge();

                    // An abort reports "Success" even when AbortProcessing swallowed an error or
                    // timed out.
                    return "Success";
                }

                //stop - clear command queue - set signal
                if (IsStopOperation(commandtype, commandid))
                {
                    // The worker is signalled first so a running operation ends, and the stop
                    // command is still queued afterwards.
                    StopProcessing();
                }


                CommandItem command = new CommandItem();
                command.CommandType = commandtype;
                command.CommandId = commandid;
                command.Block = block;
                command.Details = commanddetails;
                command.Signal = new ManualResetEvent(false);
                command.Signal.Reset();

                return ProcessCommand(command);
            }
            catch (Exception ex)
            {
                _loggerControl.LogWarning(TRACENAME + "SendCommand" + " - EXCEPTION - SendCommand(" + commandid.ToString() + ", " 
                    + commandtype.ToString() + ")" +
                    _loggerControl.FormatException(ex));

                // Every failure, including a worker timeout, is reduced to "Failed"; the details
                // go only to the log.
                return "Failed";
            }
        }

        /// <summary>
        /// Queues a command and waits for its signal. Non-blocking commands are answered "Success"
        /// and signalled inside the lock, so the wait below returns at once; blocking ones wait for
        /// the command thread to fill in Response or CommandException and set the signal.
        /// </summary>
        private string ProcessCommand(CommandItem commanditem)
        {
            lock (_commandQueue)
            {
                _commandQueue.Add(commanditem);

                if (!(commanditem.Block))
                {
                    _loggerControl.Trace(TRACENAME + "ProcessCommand() - Setting the response to Success for Asynch call " 
                        + commanditem.CommandType.ToString() + " " 
                        + commanditem.CommandId.ToString() + " added to the command q - total count " + _commandQueue.Count.ToString());

                    //return success for non block calls before the request is process by the thread   
                    commanditem.Response = "Success";
                    commanditem.Signal.Set();
                }
            }

            // Waits at most 20000 ms, i.e. 20 seconds; on timeout a failure is recorded so the
            // caller gets an error instead of hanging.
            if (!(commanditem.Signal.WaitOne(20000)))
            {
                commanditem.CommandException = new Exception("Worker is not responding - Power cycle the scanner - Restart Quaroro Scanner Service");
                commanditem.Response = "Failed";
            }

            _loggerControl.Trace(TRACENAME + "ProcessCommand - Response: " + commanditem.Response);

            if (commanditem.CommandException != null)
            {
                // An exception set by the worker or by the timeout is thrown on the caller's
                // thread, where the public methods turn it into the response text.
                throw commanditem.CommandException;
            }

            return commanditem.Response;
        }

        /// <summary>
        /// Ends whatever is running: signals a busy worker, drops all queued commands, then queues
        /// an OperationAbort complete command, blocking or not as asked.
        /// </summary>
        private void AbortProcessing(bool block)
        {
            _loggerControl.Trace(TRACENAME + "AbortProcessing block - " + block.ToString());
            try
            {
                StopProcessing();

                //clear command queue
                lock (_commandQueue)
                {
                    // Cleared after StopProcessing so commands queued while the worker was
                    // stopping are dropped too.
                    _commandQueue.Clear();
                }


                CommandItem command = new CommandItem();
                command.CommandType = CommandType.CompleteOperation;
                command.CommandId = (int)CompleteType.OperationAbort;
                command.Details = string.Empty;
                command.Block = block;
                command.Signal = new ManualResetEvent(false);
                command.Signal.Reset();

                ProcessCommand(command);
            }
            catch (Exception ex)
            {
                // Errors, including the 20 second timeout from ProcessCommand, are only traced, so
                // callers carry on as if the abort went through.
                _loggerControl.Trace(TRACENAME + "AbortProcessing EXCEPTION: - " + ex.Message);
            }
        }

        /// <summary>
        /// Signals the worker only when it reports Busy, then pauses the caller for 1.5 seconds to
        /// give it time to react; in any other state nothing happens.
        /// </summary>
        private void StopProcessing()
        {
            //stop current operation
            if (_sciWorker.State.Equals("Busy"))
            {
                _loggerControl.LogInformation(TRACENAME + "StopProcessing: _signalStop SET - and wait 1500");
                _signalStop.Set();
                Thread.Sleep(1500);
            }
        }

        /// <summary>
        /// Rejects null or empty ids with "Invalid UserId"; whitespace-only ids pass.
        /// </summary>
        private void ValidateUserId(string userid)
        {
            if (String.IsNullOrEmpty(userid))
            {
                _loggerControl.Trace(TRACENAME + "ValidateUserId - Invalid UserId - userid is null or empty");
                throw new Exception("Invalid UserId");
            }
        }

        /// <summary>
        /// Allows a claim when nobody holds it or the same user already does.
        /// </summary>
        private void ValidateAllowClaim(string userid)
        {
            if (!(String.IsNullOrEmpty(_userId)))
            {
                if (!(_userId.Equals(userid)))
                {
                    _loggerControl.Trace(TRACENAME + "ValidateAllowClaim - Already Claimed by another user");
                    throw new Exception("Already Claimed");
                }
            }
        }

        /// <summary>
        /// Requires an existing claim by exactly this user; the comparison is case-sensitive.
        /// </summary>
        private void ValidateClaim(string userid)
        {
            if (String.IsNullOrEmpty(_userId))
            {
                _loggerControl.Trace(TRACENAME + "ValidateClaim - Not Claimed");
                throw new Exception("Not Claimed");
            }

            if (!(_userId.Equals(userid)))
            {
                _loggerControl.Trace(TRACENAME + "ValidateClaim - Already Claimed by another user");
                throw new Exception("Already Claimed");
            }
        }

        /// <summary>
        /// Fails with "Not Connected" or "Reconnected"; in both worker cases the claim is cleared
        /// first, so the user must claim again.
        /// </summary>
        private void ValidateConnected()
        {
            if (_sciWorker == null)
            {
                _loggerControl.Trace(TRACENAME + "ValidateConnected - Not Connected - _sciWorker is null");
                throw new Exception("Not Connected");
            }

            if (_sciWorker.IsConnected == false)
            {
                _userId = string.Empty;
                _loggerControl.Trace(TRACENAME + "ValidateConnected - Not Connected - IsConnected = false");
                throw new Exception("Not Connected");
            }

            if (_sciWorker.IsReconnected == true)
            {
                _userId = string.Empty;
                _loggerControl.Trace(TRACENAME + "ValidateConnected - Reconnected during session");
                throw new Exception("Reconnected");
            }
        }

        /// <summary>
        /// Per-state checks: Idle refuses decision accept or reject; Busy refuses a non-blocking
        /// abort, error acknowledge and baseline; Error allows only abort and error acknowledge.
        /// Any other state string passes every command.
        /// </summary>
        private void ValidateState(CommandType commandtype, int servicecommand, bool block)
        {
            if (_sciWorker.State.Equals("Idle"))
            {
                if (IsDecisionItemAccept(commandtype, servicecommand) || IsDecisionItemReject(commandtype, servicecommand))
                {
                    _loggerControl.Trace(TRACENAME + "ValidateState - Invalid State - " + _sciWorker.State + " for " + servicecommand.ToString());
                    throw new Exception("Invalid State");
                }
            }
            else if (_sciWorker.State.Equals("Busy"))
            {
                if ((!(block)) && IsAbortOperation(commandtype, servicecommand))
                {
                    _loggerControl.Trace(TRACENAME + "ValidateState - Invalid State - " + _sciWorker.State + " for " + servicecommand.ToString());
                    throw new Exception("Invalid State");
                }
                else if (IsErrorAcknowlege(commandtype, servicecommand) 
                    || IsBaselineOperation(commandtype, servicecommand))
                {
                    _loggerControl.Trace(TRACENAME + "ValidateState - Invalid State - " + _sciWorker.State + " for " + servicecommand.ToString());
                    throw new Exception("Invalid State");
                }
            }
            else if (_sciWorker.State.Equals("Error"))
            {
                if (!(IsAbortOperation(commandtype, servicecommand)) 
                    && !(IsErrorAcknowlege(commandtype, servicecommand)))
                {
                    _loggerControl.Trace(TRACENAME + "ValidateState - Invalid State - " + _sciWorker.State + " for " + servicecommand.ToString());
                    throw new Exception("Invalid State");
                }
            }
        }

        /// <summary>
        /// The helpers below match only CompleteOperation commands, casting the id through int to
        /// CompleteType; other command types always give false.
        /// </summary>
        private bool IsDecisionItemAccept(CommandType commandtype, long command)
        {
            if (commandtype != CommandType.CompleteOperation)
            {
                return false;
            }

            //convert to completetype
            CompleteType type = (CompleteType)((int)command);

            return type == CompleteType.DecisionAccept;
        }

        private bool IsDecisionItemReject(CommandType commandtype, long command)
        {
            if (commandtype != CommandType.CompleteOperation)
            {
                return false;
            }

            //convert to completetype
            CompleteType type = (CompleteType)((int)command);

            return type == CompleteType.DecisionReject;
        }

        private bool IsAbortOperation(CommandType commandtype, long command)
        {
            if (commandtype != CommandType.CompleteOperation)
            {
                return false;
            }

            //convert to completetype
            CompleteType type = (CompleteType)((int)command);

            return type == CompleteType.OperationAbort;
        }

        private bool IsStopOperation(CommandType commandtype, long command)
        {
            if (commandtype != CommandType.CompleteOperation)
            {
                return false;
            }

            //convert to completetype
            CompleteType type = (CompleteType)((int)command);

            return type == CompleteType.OperationStop;
        }

        private bool IsErrorAcknowlege(CommandType commandtype, long command)
        {
            if (commandtype != CommandType.CompleteOperation)
            {
                return false;
            }

            //convert to completetype
            CompleteType type = (CompleteType)((int)command);

            return type == CompleteType.ErrorAck;
        }

        /// <summary>
        /// Matches on the command type alone; the id is ignored.
        /// </summary>
        private bool IsBaselineOperation(CommandType commandtype, long command)
        {
            return (commandtype == CommandType.BaselineOperation ? true : false);
        }
    }
}
