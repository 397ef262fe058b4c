/*
 * Runs scanner commands for a command dispatcher. Each CommandItem enters through
 * ProcessCommandItem. ProcessOperation then sends start, complete and baseline commands to
 * per-operation methods, which drive the IScannerDevice through its begin, wait, complete, end and
 * recover calls. Each operation fills a ResponseData and collects notifications and ExceptionData
 * along the way, then passes them to QueueResponse, which merges them, serializes the response and
 * sends it through SciMessageQueue. The calls share state: _state moves between Idle, Busy and
 * Error, _operationStart and _operationComplete hold the current command details, _scannerDetail
 * caches device capabilities, and _decisionResponse carries a held decision item from ScanDecision
 * to the later accept or reject. Connect must succeed first, because it initializes the start and
 * complete details from the device configuration, and the shared stop event is polled during waits
 * and batch loops so an operation can be cut short.
 */
namespace QUARORO.Sci.Man
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading;

    internal class SciWorker
    {
        private static readonly object _SyncState = new object();

        /// <summary>
        /// Prefix for every trace and log line written by this class, so worker messages can be
        /// picked out of the shared logger output.
        /// </summary>
        private const string TRACENAME = "WORKER - ";
        /// <summary>
        /// When a caller passes -1 as the wait interval, WaitForOperation and WaitForDocDetect skip
        /// their elapsed-time check. They then keep polling until the device succeeds, a
        /// non-timeout error occurs or the stop event is set.
        /// </summary>
        private const int _ForEver = -1;
        /// <summary>
        /// WaitForDocDetect hands this value to the device on every document-detect poll. The
        /// overall time limit of that loop is the caller's waitinterval, not this value.
        /// </summary>
        private const int _WaitDocDetect = -1;

        /// <summary>
        /// The same logger instance is passed to OperationStart and OperationComplete in the
        /// constructor, so their traces land in the same trace buffer that LogTrace and ClearTrace
        /// flush or drop here.
        /// </summary>
        private QUARORO.Sci.Log.LogWriter _loggerWorker = null;

        /// <summary>
        /// Stop event shared with the owner. IsLastItem and ThrowStopWarning only poll it with
        /// WaitOne(0), and ResetStopSignal clears it before each operation so a stop left over from
        /// an earlier command does not end the next one.
        /// </summary>
        private ManualResetEvent _signalStop;

        /// <summary>
        /// The device that every Scanner* wrapper, detection check and data-gathering method talks
        /// to; this class never replaces it after construction.
        /// </summary>
        private QUARORO.Scanner.IScannerDevice _scannerDevice = null;

        /// <summary>
        /// Fixed origin for the day count that GenerateIrn embeds in each item reference number;
        /// set once in the constructor.
        /// </summary>
        private DateTime _irnBaseDateTime;

        /// <summary>
        /// Written by Connect, VerifyScannerActive and the catch in Disconnect; Disconnect only
        /// deactivates the device while this is true.
        /// </summary>
        private bool _isConnected = false;

        /// <summary>
        /// Set every time a connection check or Connect fails. Nothing in this class clears it, so
        /// once set, IsReconnected reports true as soon as _isConnected becomes true again.
        /// </summary>
        private bool _isReconnect = false;

        /// <summary>
        /// Cached device capabilities and metadata. The Cap* availability checks, license lookups,
        /// serial number checks and IRN prefix all read this copy. It is refreshed on activation,
        /// baseline reset, maintenance and every read of ScannerDetailXml.
        /// </summary>
        private QUARORO.Sci.Xml.ScannerDetail _scannerDetail = null;

        /// <summary>
        /// Details of the current start command. They are seeded by Initialize from the device
        /// configuration and changed by Update for each StartOperation, and the per-item methods
        /// read them throughout an operation.
        /// </summary>
        private OperationStart _operationStart = null;

        /// <summary>
        /// Details of the current complete command, filled by Update only for a decision accept;
        /// DecisionItemAccept and AckError read their OperationId and overrides.
        /// </summary>
        private OperationComplete _operationComplete = null;

        /// <summary>
        /// The response queued by the last ScanDecision. DecisionItemAccept and DecisionItemReject
        /// take it up again, strip its Hold notification, raise its sequence and queue it once
        /// more, so one of them may only run after a ScanDecision.
        /// </summary>
        private QUARORO.Sci.Xml.ResponseData _decisionResponse = null;

        /// <summary>
        /// Holds the values Idle, Busy or Error. Busy makes VerifyScannerActive skip the device
        /// query and lets StopOperation act. Error turns the results of decision, abort, ack and
        /// print-wait into Failed.
        /// </summary>
        private string _state = "Idle";

        /// <summary>
        /// Time the last item feed began. ThrottleFeedRate measures from it to space feeds. It
        /// starts at construction time, so the first feed's spacing counts from then.
        /// </summary>
        private DateTime _lastOperationTime;

        /// <summary>
        /// Only stores the references it is given; the ref parameters are never reassigned. The
        /// start and complete helpers still need Connect or SetBaselineOperation to call their
        /// Initialize before operations can use their details.
        /// </summary>
        internal SciWorker(ref QUARORO.Sci.Log.LogWriter loggerworker, ref ManualResetEvent signalstop, ref QUARORO.Scanner.IScannerDevice scannerdevice)
        {
            _loggerWorker = loggerworker;
            _signalStop = signalstop;

            _scannerDevice = scannerdevice;

            // Seeds the throttle base, so a first batch feed soon after construction is delayed as
            // if an item had just been fed.
            _lastOperationTime = DateTime.Now;
            _irnBaseDateTime = new DateTime(2014, 1, 1, 0, 0, 0);

            _operationStart = new OperationStart(ref loggerworker);
            _operationComplete = new OperationComplete(ref loggerworker);
        }


        /// <summary>
        /// Plain flag access; setting it from outside does not activate or deactivate the device.
        /// </summary>
        internal bool IsConnected
        {
            get
            {
                return _isConnected;
            }
            set
            {
                _isConnected = value;
            }
        }

        /// <summary>
        /// True only when a failed check has marked a reconnect and the connection is now up again.
        /// Setting it changes only the reconnect half of the pair.
        /// </summary>
        internal bool IsReconnected
        {
            get
            {
                // Both flags must hold: the reconnect mark alone says nothing while the device is
                // still down.
                return _isReconnect && _isConnected;
            }
            set
            {
                _isReconnect = value;
            }
        }

        /// <summary>
        /// Reading this property is not side-effect free: each read re-fetches ScannerDetail from
        /// the device into the cache that the capability checks and IRN generation use.
        /// </summary>
        internal string ScannerDetailXml
        {
            get
            {
                _scannerDetail = _scannerDevice.ScannerDetail;
                return QUARORO.Sci.Xml.SolveVik.SerializeObject(_scannerDetail);
            }
        }

        /// <summary>
        /// Serializes the baseline start details that SetBaselineOperation stores, not the details
        /// of whatever operation is running.
        /// </summary>
        internal string StartOperationDetailXml
        {
            get
            {
                return QUARORO.Sci.Xml.SolveVik.SerializeObject(_operationStart.BaselineStartOperationDetail);
            }
        }

        internal string State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
            }
        }

        /// <summary>
        /// Reports whether the device is still active and marks a reconnect when it is not. Any
        /// exception from the device query is treated as disconnected and not rethrown.
        /// </summary>
        internal bool VerifyScannerActive()
        {
            try
            {
                // While an operation is running, the device is not queried and the call reports
                // active, so a health check does not interfere with a scan in progress.
                if (_state.Equals("Busy"))
                {
                    return true;
                }

                _isConnected = _scannerDevice.DetectedScannerActive;
                if (!_isConnected)
                {
                    // A lost connection also drops the state back to Idle, so a later Busy guard
                    // cannot keep reporting active for a dead device.
                    _state = "Idle";
                    _isReconnect = true;
                    _loggerWorker.Trace(TRACENAME + "VerifyScannerActive - Not connected - RECONNECT");
                    // Flushes the trace collected so far; the same argument is used by
                    // VerifyScannerDetected, Connect and Disconnect.
                    _loggerWorker.LogTrace(150);
                }
            }
            catch
            {
                // Any failure of the device query counts as not connected; unlike the branch above
                // it does not set the reconnect mark or the Idle state.
                _isConnected = false;
            }

            return _isConnected;
        }

        /// <summary>
        /// Returns the device's presence flag; all logging work happens in the finally block, after
        /// that value is known, even if the query throws. The caller's logged flag decides whether
        /// the result is traced or, when absent again, the pending trace is dropped.
        /// </summary>
        internal bool VerifyScannerDetected(ref bool logged)
        {
            bool detected = false;
            try
            {
                detected = _scannerDevice.DetectedScannerPresent;
                return detected;
            }
            finally
            {
                // Non-short-circuit & evaluates both flags; when the scanner is missing and this
                // result was already logged, the pending trace is dropped so repeated polling does
                // not fill the log.
                if (!detected & logged)
                {
                    _loggerWorker.ClearTrace(); // repetitive trace if scanner not present
                }

                // Only the first check of a series is written out; the method never sets logged
                // itself, so the caller must flip it.
                if (!logged)
                {
                    _loggerWorker.Trace(TRACENAME + "VerifyScannerDetected " + detected.ToString());
                    _loggerWorker.LogTrace(150);
                }

                // Trace-level logging follows presence: with no scanner attached, detailed tracing
                // stays off until the device is seen again.
                _loggerWorker.TraceLevelLogging = detected;
            }
        }

        /// <summary>
        /// Activates the device and, if that works, seeds the start and complete details from the
        /// device configuration and cached detail. Returns false on a failed activation or any
        /// exception; the finally block always settles the state and flushes the trace.
        /// </summary>
        internal bool Connect()
        {
            // Starts the connect trace from a clean buffer, so earlier repetitive detection traces
            // are not flushed with it.
            _loggerWorker.ClearTrace();
            _loggerWorker.Trace(TRACENAME + "Connect");

            List<QUARORO.Sci.Xml.ExceptionData> exceptions = new List<QUARORO.Sci.Xml.ExceptionData>();

            try
            {
                // ScannerActivate can return true while still adding an exception to the list, for
                // a device error other than a plain activation failure; the finally block below
                // then puts the state into Error.
                _isConnected = ScannerActivate(ref exceptions);
                if (!_isConnected)
                {
                    _isReconnect = true;
                    _loggerWorker.Trace(TRACENAME + "Connect - Not connected - RECONNECT");
                    return false;
                }
                else
                {
                    // Initialize must run after activation, because it reads the configuration and
                    // the scanner detail that activation just refreshed.
                    _operationStart.Initialize(_scannerDevice.Configuration, ref _scannerDetail);
                    _operationComplete.Initialize(ref _scannerDetail);
                }

                return true;
            }
            catch (Exception e)
            {
                _loggerWorker.LogError("Connect", TRACENAME + "Connect EXCEPTION: " + e.Message);
                // An unexpected exception is turned into an Error-level entry, which makes the
                // finally block set the Error state; no response is queued for it when the device
                // never connected.
                exceptions.Add(QUARORO.Sci.Xml.SolveVik.CreateExceptionData(QUARORO.Scanner.SciExceptionNumber.ScannerErrorExceptionConnect, "Error", "Scanner", "Exception (Connect: " + e.Message + ")", "Check scanner power and connection"));
                return false;
            }
            finally
            {
                // Idle is the default outcome; it is overwritten only by an exception entry whose
                // Code is Error.
                _state = "Idle";
                if (exceptions.Count > 0)
                {
                    // If there is a critical error set the state to Error
                    foreach (QUARORO.Sci.Xml.ExceptionData exc in exceptions)
                    {
                        // The first Error-level entry is enough; warnings alone leave the state
                        // Idle.
                        if (exc.Code.Equals("Error"))
                        {
                            _state = "Error";
                            break;
                        }
                    }


                    // Exceptions are only reported to the client over a live connection, through a
                    // response with an empty start type.
                    if (_isConnected)
                    {
                        List<string> notifications = new List<string>();
                        var responsedata = QUARORO.Sci.Xml.SolveVik.NewResponseData(string.Empty);
                        QueueResponse(ref responsedata, ref exceptions, ref notifications);
                    }
                }

                // Flushes the trace on every path, including the early false return above.
                _loggerWorker.LogTrace(150);
            }
        }

        /// <summary>
        /// Aborts any running operation and deactivates the device when connected; otherwise it
        /// only resets the state. A device exception marks the worker disconnected, and the trace
        /// is flushed in every case.
        /// </summary>
        internal void Disconnect()
        {
            _loggerWorker.Trace(TRACENAME + "Disconnect()");

            try
            {
                if (_isConnected)
                {
                    // Abort runs non-blocking with no exception list, so no response is queued and
                    // recovery errors only affect the state and the log.
                    AbortOperation(false, null);
                    _scannerDevice.Deactivate();
                }
                else
                {
                    _loggerWorker.Trace(TRACENAME + "Disconnect() - not connected - setting State to Idle");
                    State = "Idle";
                }
            }
            catch
            {
                _isConnected = false;
            }
            finally
            {
                _loggerWorker.LogTrace(150);
            }
        }

        /// <summary>
        /// Runs one command and, for a blocking command, copies the response back and sets the
        /// caller's Signal. Work happens on a copy, so the caller's item sees only the final
        /// Response, or Failed with the exception, once processing is done. Non-blocking failures
        /// are only logged.
        /// </summary>
        internal void ProcessCommandItem(ref CommandItem commanditem)
        {
            _loggerWorker.LogTrace();

            string tracename = TRACENAME + "ProcessCommandItem(" + commanditem.CommandType.ToString() + ", " + commanditem.CommandId.ToString() + ", " + commanditem.Block.ToString() + ")";
            _loggerWorker.Trace(tracename);
            // Responses written during processing go to this copy; for blocking commands the
            // caller's item changes only once processing has finished.
            CommandItem workingcommanditem = new CommandItem();
            try
            {
                workingcommanditem.CommandType = commanditem.CommandType;
                workingcommanditem.CommandId = commanditem.CommandId;
                workingcommanditem.Details = commanditem.Details;
                workingcommanditem.Block = commanditem.Block;

                ProcessOperation(ref workingcommanditem);

                _loggerWorker.Trace(tracename + " complete");

                // Only blocking commands wake the caller; for non-blocking ones the client gets
                // its result from the queued responses.
                if (workingcommanditem.Block)
                {
                    _loggerWorker.Trace(tracename + " response: " + workingcommanditem.Response);
                    commanditem.Response = workingcommanditem.Response;
                    commanditem.Signal.Set();
                }
            }
            catch (Exception e)
            {
                // A blocking caller is always released, here with Failed and the exception
                // attached, so it does not wait forever on the signal.
                if (workingcommanditem.Block)
                {
                    commanditem.Response = "Failed";
                    commanditem.CommandException = e;
                    commanditem.Signal.Set();
                }

                _loggerWorker.LogError(tracename + "  EXCEPTION: " + e.Message);
            }
            // Trace code built from the command: 100 + type*10 + id. For example, command type
            // value 2 with id 3 gives 123.
            _loggerWorker.LogTrace(100 + ((int)commanditem.CommandType * 10) + (int)commanditem.CommandId);
        }

        /// <summary>
        /// Reloads the scanner detail and re-initializes the start details from the device
        /// configuration. An empty XML makes SetBaselineOperation take that path, and any result
        /// string is discarded.
        /// </summary>
        internal void ResetBaselineXml()
        {
            _loggerWorker.Trace(TRACENAME + "ResetBaselineXml()");
            List<QUARORO.Sci.Xml.ExceptionData> exceptions = new List<QUARORO.Sci.Xml.ExceptionData>();
            SetBaselineOperation(string.Empty, exceptions);
        }

        /// <summary>
        /// Activates the device and caches its detail. Returns false for an activation failure
        /// reported with the message Activate, and for any other exception. Other scanner errors
        /// add an Error entry and still return true, so Connect proceeds and then sets the Error
        /// state.
        /// </summary>
        private bool ScannerActivate(ref List<QUARORO.Sci.Xml.ExceptionData> exceptions)
        {
            _loggerWorker.Trace(TRACENAME + "ScannerActivate");
            try
            {
                State = "Idle";
                _scannerDevice.Activate();
                _scannerDetail = _scannerDevice.ScannerDetail;
                // Only used for tracing: looks up a named component's version in the versions list
                // of the freshly cached detail.
                _loggerWorker.Trace(TRACENAME + "ScannerActivate - Quaroro Scanner Service version: " + QUARORO.Sci.Xml.SolveVik.GetVersionByName(@"NorriTra.exe", _scannerDetail.Versions));

                return true;
            }
            catch (QUARORO.Scanner.ScannerException e)
            {
                _loggerWorker.LogError("ScannerActivate", TRACENAME + "ScannerActivate failed - Description[" + e.Message + "] Action[" + e.Action + "]");
                // A plain activation failure counts as not connected, which makes Connect mark a
                // reconnect.
                if (e.Message.Equals("Activate"))
                {
                    return false;
                }
                // Other device errors leave the device treated as connected but faulty: the entry
                // goes back to Connect through the shared list.
                exceptions.Add(QUARORO.Sci.Xml.SolveVik.CreateExceptionData(QUARORO.Scanner.SciExceptionNumber.ScannerErrorExceptionActivate, "Error", "Scanner", "Exception (Activate:" + e.Message + ")", e.Action));
                return true;
            }
            catch (Exception e)
            {
                _loggerWorker.LogError(TRACENAME + "ScannerActivate - Exception: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Dispatches one command by type. For starts it first merges new details and pushes them
        /// to the device with OperationSetup. Any exception is reported in a ProcessOperation
        /// response and then rethrown to ProcessCommandItem.
        /// </summary>
        private void ProcessOperation(ref CommandItem commanditem)
        {
            _loggerWorker.Trace(TRACENAME + "ProcessOperation - " + commanditem.CommandType.ToString());

            // Switches the logger out of single-trace mode for the operation.
            _loggerWorker.Singletrace = false;

            List<QUARORO.Sci.Xml.ExceptionData> exceptions = new List<QUARORO.Sci.Xml.ExceptionData>();

            // Clears a leftover stop before any work, so only a stop raised during this command
            // can interrupt it.
            ResetStopSignal();

            string details = commanditem.Details;

            try
            {
                switch (commanditem.CommandType)
                {
                    case CommandType.StartOperation:
                        {
                            StartType starttype = (StartType)commanditem.CommandId;
                            // A start type whose value is 0 skips the detail update and setup, and
                            // the operation then runs with the current details unchanged.
                            if (starttype > 0)
                            {
                                _operationStart.Update(starttype.ToString(), details, ref exceptions);
                                // The device receives the merged details before the operation
                                // begins, so begin and wait calls see the new settings.
                                _scannerDevice.OperationSetup(_operationStart.Details);
                            }
                            ProcessStartOperation(starttype, commanditem.Details, ref exceptions);
                        }
                        break;

                    case CommandType.CompleteOperation:
                        {
                            ProcessCompleteOperation(ref commanditem, ref exceptions);
                        }
                        break;

                    case CommandType.BaselineOperation:
                        {
                            commanditem.Response = SetBaselineOperation(details, exceptions);
                        }
                        break;

                }
            }
            catch (Exception e)
            {
                // Any escaping exception, including failed detail parsing or unknown enum names,
                // is reported as an input data error in its own response before being rethrown.
                exceptions.Add(QUARORO.Sci.Xml.SolveVik.CreateExceptionData(QUARORO.Scanner.SciExceptionNumber.DataErrorExceptionDeserialize, "Error", "Data", "Exception (" + e.Message + ")", "Check input data"));
                List<string> notifications = new List<string>();
                QUARORO.Sci.Xml.ResponseData responsedata = QUARORO.Sci.Xml.SolveVik.NewResponseData("ProcessOperation");
                QueueResponse(ref responsedata, ref exceptions, ref notifications);
                // Rethrowing here lets ProcessCommandItem release a blocking caller with Failed.
                throw e;
            }
        }

        private void ProcessStartOperation(StartType starttype, string startdetails, ref List<QUARORO.Sci.Xml.ExceptionData> exceptions)
        {
            _loggerWorker.Trace(TRACENAME + "ProcessStartOperation - StartType: " + starttype.ToString());

            // Start types without a case fall through with nothing done and no response queued.
            switch (starttype)
            {
                case StartType.Maintenance:
                    {
                        // Maintenance sets its start type by hand because the detail update above
                        // does not run when the start type value is 0.
                        _operationStart.Details.StartType = "Maintenance";
                        Maintenance(startdetails);
                        break;
                    }
                case StartType.ScanSingleItem:
                    {
                        ScanSingle(exceptions);
                        break;
                    }
                case StartType.ScanDecisionItem:
                    {
                        ScanDecision(exceptions);
                        break;
                    }
                case StartType.ScanIdCard:
                    {
                        ScanIdCard(exceptions);
                        break;
                    }
                case StartType.ScanBatchItems:
                    {
                        ScanBatch(exceptions);
                        break;
                    }
                case StartType.SwipeMsrCard:
                    {
                        SwipeMsrCard(exceptions);
                        break;
                    }
                case StartType.Print:
                    {
                        Print(exceptions);
                        break;
                    }
                case StartType.PressSignalButton:
                    {
                        PressSignalButton(exceptions);
                        break;
                    }
                case StartType.Display:
                    {
                        Display(exceptions);
                        break;
                    }
                case StartType.CleanCycle:
                    {
                        RunCleanCycle(exceptions);
                        break;
                    }
            }
        }

        /// <summary>
        /// Dispatches complete commands and sets the command response to each handler's Success or
        /// Failed string. Complete types without a case leave the response unset.
        /// </summary>
        private void ProcessCompleteOperation(ref CommandItem commanditem, ref List<QUARORO.Sci.Xml.ExceptionData> exceptions)
        {
            CompleteType completetype = (CompleteType)commanditem.CommandId;
            _loggerWorker.Trace(TRACENAME + "ProcessCompleteOperation - " + completetype.ToString());
            string details = commanditem.Details;

            switch (completetype)
            {
                case CompleteType.DecisionAccept:
                    {
                        // Only an accept merges complete-command details, using the start details'
                        // RGB setting, and pushes them to the device before completing the held
                        // item.
                        _operationComplete.Update(details, _operationStart.IsRgb, ref exceptions);
                        _scannerDevice.OperationSetup(_operationComplete.Details);
                        commanditem.Response = DecisionItemAccept(exceptions);
                    }
                    break;

                case CompleteType.DecisionReject:
                    {
                        commanditem.Response = DecisionItemReject(exceptions);
                    }
                    break;

                case CompleteType.PrintWait:
                    {
                        // The print wait is fixed at 2000 ms here, passed as one device wait
                        // slice.
                        commanditem.Response = PrintWait(2000, exceptions);
                    }
                    break;

                case CompleteType.OperationAbort:
                    {
                        // The command's Block flag decides whether abort queues its own ErrorAck
                        // response.
                        commanditem.Response = AbortOperation(commanditem.Block, exceptions);
                    }
                    break;

                case CompleteType.ErrorAck:
                    {
                        // ErrorAck recovers and also sends a response, unlike the silent recovery
                        // RecordException performs after timeouts.
                        commanditem.Response = AckError(exceptions, true);
                    }
                    break;

                case CompleteType.OperationStop:
                    {
                        commanditem.Response = StopOperation(exceptions);
                    }
                    break;
            }
        }

        /// <summary>
        /// Scans one item: optional document-detect response, then feed, wait, sensor checks, data
        /// gathering and operation end, with one response queued at the end. A scanner exception is
        /// recorded instead of thrown, so the final response always goes out.
        /// </summary>
        private void ScanSingle(List<QUARORO.Sci.Xml.ExceptionData> exceptions)
        {
            _loggerWorker.Trace(TRACENAME + "ScanSingle");
            State = "Busy";

            var responsedata = QUARORO.Sci.Xml.SolveVik.NewResponseData(_operationStart.Details.StartType);
            responsedata.OperationId = _operationStart.Details.OperationId;
            List<string> notifications = new List<string>();
            // Feed rate comes from the batch license, or 0 without one. With 0, BeginNewItemScan
            // does not pace feeds, except for the scanner type that ThrottleFeedRate singles out.
            int feedrate = GetFeedRate(_operationStart.Details.StartType);
            // StartTimeout is in milliseconds and bounds each wait below; -1 means wait until done
            // or stopped.
            int waitinterval = Convert.ToInt32(_operationStart.Details.StartTimeout);

            try
            {
                // Handle send doc detect
                if (_operationStart.IsSendDocDetect())
                {
                    _loggerWorker.Trace(TRACENAME + "ScanSingle - WaitForDocDetect");
                    WaitForDocDetect(StartType.ScanSingleItem, waitinterval, ref notifications);
                    notifications.Add("DocDetected");
                    responsedata.Scanner = GatherScannerData(ref exceptions);
                    QueueResponse(ref responsedata, ref exceptions, ref notifications);
                    notifications.Clear();
                    // The scan result goes out under the next sequence number.
                    responsedata.Sequence++;
                }

                // Records when this feed started, so the next feed is spaced from it by
                // ThrottleFeedRate.
                _lastOperationTime = BeginNewItemScan(StartType.ScanSingleItem, feedrate);
                WaitForOperation(StartType.ScanSingleItem, waitinterval, ref notifications);
                // Sensor checks run after the item has been scanned. A double feed can throw,
                // depending on StopOnError, while hopper-empty and data-loss only add
                // notifications or warnings.
                IsHopperEmpty(ref notifications);
                IsDoubleFeed(StartType.ScanSingleItem, ref notifications, ref exceptions);
                IsDataLoss(StartType.ScanSingleItem, ref notifications, ref exceptions);
                // Fills item, scanner, MICR, K2iq, OCR and image data into the response; a
                // gathering step set to stop on error throws here and skips the operation end.
                GatherItemScanData(ref responsedata, ref exceptions, ref notifications);

                // The operation ends only on the success path; after a failure, recovery is left
                // to RecordException, which runs AckError for timeouts and stops.
                ScannerOperationEnd(StartType.ScanSingleItem, null);

                State = "Idle";
            }
            catch (QUARORO.Scanner.SciException e)
            {
                _loggerWorker.LogError(TRACENAME + "ScanSingle Failed [Code: " + e.Code + "] [Description: " + e.Description + "] [Action: " + e.Action + "]");
                // Hopper state is reported even on failure, so the client can tell an empty hopper
                // from another fault.
                IsHopperEmpty(ref notifications);
                RecordException(e, ref exceptions);
            }

            // Runs on both paths; a document-detect response already queued used the earlier
            // sequence number.
            QueueResponse(ref responsedata, ref exceptions, ref notifications);
        }

        /// <summary>
        /// Scans one item and leaves it held in the device for a later accept or reject. It does
        /// not end the operation or return to Idle, so the worker stays Busy. The queued response
        /// is kept in _decisionResponse for DecisionItemAccept or DecisionItemReject.
        /// </summary>
        private void ScanDecision(List<QUARORO.Sci.Xml.ExceptionData> exceptions)
        {
            _loggerWorker.Trace(TRACENAME + "ScanDecision");
            State = "Busy";

            var responsedata = QUARORO.Sci.Xml.SolveVik.NewResponseData(_operationStart.Details.StartType);
            responsedata.OperationId = _operationStart.Details.OperationId;
            List<string> notifications = new List<string>();
            int feedrate = GetFeedRate(_operationStart.Details.StartType);
            int waitinterval = Convert.ToInt32(_operationStart.Details.StartTimeout);

            try
            {
                // Decision scans need an endpoint whose detail offers Hold; otherwise the
                // operation is refused before anything is fed.
                if (!this._scannerDetail.CapEndpoint.Detail.Contains("Hold"))
                {
                    throw new QUARORO.Scanner.SciException(8224, "Error", "Scanner", "ScanDecisionItem failed ([Unavailable])", "Operation cancelled");
                }

                // Handle send doc detect
                if (_operationStart.IsSendDocDetect())
                {
                    _loggerWorker.Trace(TRACENAME + "ScanDecision - SendDocDetect");
                    WaitForDocDetect(StartType.ScanDecisionItem, waitinterval, ref notifications);
                    notifications.Add("DocDetected");
                    responsedata.Scanner = GatherScannerData(ref exceptions);
                    this.QueueResponse(ref responsedata, ref exceptions, ref notifications);
                    notifications.Clear();
                    responsedata.Sequence++;
                }

                _lastOperationTime = BeginNewItemScan(StartType.ScanDecisionItem, feedrate);
                WaitForOperation(StartType.ScanDecisionItem, waitinterval, ref notifications);

                // Hold tells the client the item is waiting for a decision; accept and reject
                // later strip it from the stored notifications.
                notifications.Add("Hold");

                IsHopperEmpty(ref notifications);
                IsDoubleFeed(StartType.ScanDecisionItem, ref notifications, ref exceptions);
                IsDataLoss(StartType.ScanDecisionItem, ref notifications, ref exceptions);
                GatherItemScanData(ref responsedata, ref exceptions, ref notifications);
            }
            catch (QUARORO.Scanner.SciException e)
            {
                _loggerWorker.LogError(TRACENAME + "ScanDecision Failed [Code: " + e.Code + "] [Description: " + e.Description + "] [Action: " + e.Action + "]");
                IsHopperEmpty(ref notifications);
                RecordException(e, ref exceptions);
            }

            QueueResponse(ref responsedata, ref exceptions, ref notifications);

            // Stored after queueing, so it already carries the merged notifications and exceptions
            // that accept and reject extend.
            _decisionResponse = responsedata;
        }

        /// <summary>
        /// Feeds items continuously until the hopper empties or a stop is signalled. Each next item
        /// is begun before the current one's data is gathered, and one response is queued per item
        /// with sequence count+1. A failure queues the current response with the exception, and the
        /// finally block logs the achieved rate when a feed rate applied.
        /// </summary>
        private void ScanBatch(List<QUARORO.Sci.Xml.ExceptionData> exceptions)
        {
            _loggerWorker.Trace(TRACENAME + "ScanBatch");
            State = "Busy";

            QUARORO.Sci.Xml.ResponseData responsedata = QUARORO.Sci.Xml.SolveVik.NewResponseData(_operationStart.Details.StartType);
            responsedata.OperationId = _operationStart.Details.OperationId;
            List<string> notifications = new List<string>();
            DateTime starttime = DateTime.Now;
            Int32 feedrate = GetFeedRate(_operationStart.Details.StartType); // DPM
            Int32 waitinterval = Convert.ToInt32(_operationStart.Details.StartTimeout);
            bool beginnewitem = false;
            bool isbatchprocessing = true;
            int count = 0;
            try
            {
                // Without a batch feed-rate license the feed rate is 0 and batch scanning is
                // refused with an Unavailable error.
                IsBatchScanner(feedrate);

                // The first item is fed and waited for outside the loop, so each loop pass starts
                // with a scanned item ready to gather.
                DateTime lastItemStartTime = BeginNewItemScan(StartType.ScanBatchItems, feedrate);
                WaitForOperation(StartType.ScanBatchItems, waitinterval, ref notifications);

                // Throttle base for the second feed is the first item's start, not the end of its
                // wait.
                this._lastOperationTime = lastItemStartTime;

                QUARORO.Scanner.SciException se = null;
                // Each pass gathers and reports the item scanned before it; the loop ends once
                // hopper-empty or stop has been seen and that last item has been reported.
                while (isbatchprocessing)
                {
                    // Also runs the double-feed and data-loss checks for the current item, which
                    // may throw and end the batch.
                    isbatchprocessing = IsBatchProcessing(ref notifications, ref exceptions);
                    if (isbatchprocessing)
                    {
                        try
                        {
                            // The next item is fed before the current item's data is read. When
                            // the feed fails, the loop keeps the exception, reports the current
                            // item first and then ends the batch.
                            lastItemStartTime = BeginNewItemScan(StartType.ScanBatchItems, feedrate);
                            // BeginNewItemScan advanced the user sequence for the new item;
                            // stepping back lets the item being gathered report its own sequence.
                            _operationStart.PreviousUserSequence();
                            beginnewitem = true;
                        }
                        catch (QUARORO.Scanner.SciException e)
                        {
                            isbatchprocessing = false;
                            // Kept until after the current item's data is gathered and counted,
                            // then thrown below, so a failed feed does not lose the last good
                            // item.
                            se = e;
                        }
                    }

                    //wait until the last item scanned has ended
                    GatherItemScanData(ref responsedata, ref exceptions, ref notifications);

                    //do this after gather data if we're going to end
                    if (isbatchprocessing)
                    {
                        // Steps the user sequence forward again to the item just fed, undoing the
                        // step back above.
                        _operationStart.NextUserSequence();
                    }

                    count++;

                    // Thrown before this item's response is queued; the catch below queues it with
                    // the exception instead.
                    if (se != null) { throw se; }
                    responsedata.Scanner = GatherScannerData(ref exceptions);
                    QueueResponse(ref responsedata, ref exceptions, ref notifications);
                    // Flushes the trace after each item, so a long batch does not build one huge
                    // trace.
                    _loggerWorker.LogTrace(103);
                    if (isbatchprocessing)
                    {
                        //Build a new responsedata for next sequence.
                        responsedata = QUARORO.Sci.Xml.SolveVik.NewResponseData(_operationStart.Details.StartType);
                        responsedata.OperationId = _operationStart.Details.OperationId;
                        // Sequence numbers follow the item count: after 3 items the next response
                        // carries sequence 4.
                        responsedata.Sequence = count + 1;
                        // An interval of 0 polls in 100 ms slices and tries to end the operation
                        // after each timeout. The wait therefore returns as soon as the fed item
                        // completes, or throws once the device reports the operation ended.
                        WaitForOperation(StartType.ScanBatchItems, 0, ref notifications);
                        // The next feed is spaced from the start of the item just waited for.
                        _lastOperationTime = lastItemStartTime;
                    }
                    // Cleared at the end of each pass, so ExtraItem is reported only when a
                    // failure happens after a new item was fed in this pass.
                    beginnewitem = false;
                }

                ScannerOperationEnd(StartType.ScanBatchItems, null);
                State = "Idle";
            }
            catch (QUARORO.Scanner.SciException e)
            {
                _loggerWorker.LogError(TRACENAME + "ScanBatch Failed [Code: " + e.Code + "] [Description: " + e.Description + "] [Action: " + e.Action + "]");
                IsHopperEmpty(ref notifications);
                RecordException(e, ref exceptions);
                // A failure after the next item was fed means one more document went through than
                // was reported, so ExtraItem tells the client.
                if (beginnewitem)
                {
                    notifications.Add("ExtraItem");
                }
                QueueResponse(ref responsedata, ref exceptions, ref notifications);
            }
            finally
            {
                _loggerWorker.LogTrace(103);
                // Rate is logged only for licensed batch scans; a refusal by IsBatchScanner leaves
                // the rate at 0 and skips it.
                if (feedrate > 0)
                {
                    LogRateMessage(count, DateTime.Now, starttime);
                }
            }
        }

        /// <summary>
        /// Throws an Unavailable error when no batch feed-rate license gave a rate, which ends
        /// ScanBatch before any feed.
        /// </summary>
        private void IsBatchScanner(int feedrate)
        {
            if (feedrate == 0)
            {
                Int32 code = 8240;
                throw new QUARORO.Scanner.SciException(code, "Error", "Scanner", "ScanBatchItems failed ([Unavailable])", "Operation cancelled");
            }
        }

        /// <summary>
        /// Reports whether another item should be fed: hopper-empty or a signalled stop end the
        /// batch. Double-feed and data-loss checks run on every call and may add warnings or throw.
        /// </summary>
        private bool IsBatchProcessing(ref List<string> notifications, ref List<QUARORO.Sci.Xml.ExceptionData> exceptions)
        {
            bool isbatchprocessing = true;

            if (IsHopperEmpty(ref notifications))
            {
                isbatchprocessing = false;
            }

            // Both checks run even when the hopper is empty, so HopperEmpty and LastItem can both
            // be reported.
            if (IsLastItem(ref notifications))
            {
                isbatchprocessing = false;
            }

            IsDoubleFeed(StartType.ScanBatchItems, ref notifications, ref exceptions);
            IsDataLoss(StartType.ScanBatchItems, ref notifications, ref exceptions);

            return isbatchprocessing;
        }

        /// <summary>
        /// Polls the stop event without waiting; a set event marks the current item as the last
        /// one. The event is not reset here; ResetStopSignal does that before the next operation.
        /// </summary>
        private bool IsLastItem(ref List<string> notifications)
        {
            if (_signalStop.WaitOne(0))
            {
                notifications.Add("LastItem");
                _loggerWorker.Trace(TRACENAME + "LastItem: _signalStop was SET");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the batch throughput to the event log in documents per minute. For example, 30
        /// items in 60 seconds gives 30 / 1.0 = 30.00 DPM. Any exception during the calculation or
        /// logging is swallowed, so rate logging cannot fail the batch.
        /// </summary>
        private void LogRateMessage(int count, DateTime d2, DateTime d1)
        {
            try
            {
                TimeSpan elapsedtime = d2 - d1;
                double rate = (count) / (elapsedtime).TotalMinutes;
                string message = TRACENAME + "Batch Scan " + count.ToString() + " items in " + (elapsedtime).TotalSeconds.ToString("F2") + " seconds RATE: " + rate.ToString("F2") + " DPM";
                _loggerWorker.EventLogInformation(message);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Scans an identity card with MICR, K2iq, virtual endorsement and OCR switched off in the
        /// start details. The feed skips BeginNewItemScan, so there is no throttling, user sequence
        /// step or physical endorsement. Failures are recorded and the response is always queued.
        /// </summary>
        private void ScanIdCard(List<QUARORO.Sci.Xml.ExceptionData> exceptions)
        {
            _loggerWorker.Trace(TRACENAME + "ScanIdCard");
            State = "Busy";

            QUARORO.Sci.Xml.ResponseData responsedata = QUARORO.Sci.Xml.SolveVik.NewResponseData(_operationStart.Details.StartType);
            responsedata.OperationId = _operationStart.Details.OperationId;
            List<string> notifications = new List<string>();

            // shutoff MICR, K2iq, VirtualEndorsement, and OCR
            _operationStart.Details.Micr.Enabled = false;
            // These flags stay off in the start details after this method returns, and a later
            // Update or Initialize may reset them.
            _operationStart.Details.K2iq.Enabled = false;
            _operationStart.Details.VirtualEndorsement.Enabled = false;
            if (_operationStart.Details.Image.Ocr != null)
            {
                _operationStart.Details.Image.Ocr.Enabled = false;
            }

            Int32 waitinterval = Convert.ToInt32(_operationStart.Details.StartTimeout);

            try
            {
                object[] scanobjects;

                // Refused before any feed when the device reports no ID card imaging capability.
                if (!this._scannerDetail.CapIdCardImaging.Available)
                {
                    throw new QUARORO.Scanner.SciException(8256, "Error", "Scanner", "ScanIdCard failed ([Unavailable])", "Operation cancelled");
                }

                // No physical endorsement is passed; only resolution and color go to the device.
                scanobjects = CreateScanObjects(null);
                ScannerOperationBegin(StartType.ScanIdCard, scanobjects);

                WaitForOperation(StartType.ScanIdCard, waitinterval, ref notifications);
                // Double-feed detection is not checked for ID cards, only data loss.
                IsDataLoss(StartType.ScanIdCard, ref notifications, ref exceptions);
                GatherItemScanData(ref responsedata, ref exceptions, ref notifications);

                ScannerOperationEnd(StartType.ScanIdCard, null);

                State = "Idle";
            }
            catch (QUARORO.Scanner.SciException e)
            {
                _loggerWorker.LogError(TRACENAME + "ScanIdCard Failed [Code: " + e.Code + "] [Description: " + e.Description + "] [Action: " + e.Action + "]");
                RecordException(e, ref exceptions);
            }

            QueueResponse(ref responsedata, ref exceptions, ref notifications);
        }

        /// <summary>
        /// Waits for a card swipe and reads its tracks. Scanner data is gathered and the response
        /// queued after either outcome, so the client always gets device status.
        /// </summary>
        private void SwipeMsrCard(List<QUARORO.Sci.Xml.ExceptionData> exceptions)
        {
            _loggerWorker.Trace(TRACENAME + "SwipeMsrCard");
            State = "Busy";

            QUARORO.Sci.Xml.ResponseData responsedata = QUARORO.Sci.Xml.SolveVik.NewResponseData(_operationStart.Details.StartType);
            responsedata.OperationId = _operationStart.Details.OperationId;
            List<string> notifications = new List<string>();
            Int32 waitinterval = Convert.ToInt32(_operationStart.Details.StartTimeout);

            try
            {
                //if msr not available then exit
                if (!this._scannerDetail.CapMsr.Available)
                {
                    throw new QUARORO.Scanner.SciException(8272, "Error", "Scanner", "SwipeMsrCard failed ([Unavailable])", "Operation cancelled");
                }

                // Swipe takes no begin details; the start timeout bounds the wait for the swipe.
                ScannerOperationBegin(StartType.SwipeMsrCard, null);

                WaitForOperation(StartType.SwipeMsrCard, waitinterval, ref notifications);
                IsDataLoss(StartType.SwipeMsrCard, ref notifications, ref exceptions);
                // MSR gathering never rethrows; missing or failed tracks only add warnings or
                // errors to the list.
                responsedata.Msr = GatherMsrData(_operationStart.Details.Msr, ref exceptions, ref notifications);

                ScannerOperationEnd(StartType.SwipeMsrCard, null);

                State = "Idle";
            }
            catch (QUARORO.Scanner.SciException e)
            {
                _loggerWorker.LogError(TRACENAME + "SwipeMsrCard Failed [Code: " + e.Code + "] [Description: " + e.Description + "] [Action: " + e.Action + "]");
                RecordException(e, ref exceptions);
            }

            // Collected after the try block, so device status is reported even when the swipe
            // failed.
            responsedata.Scanner = GatherScannerData(ref exceptions);

            QueueResponse(ref responsedata, ref exceptions, ref notifications);
        }

        /// <summary>
        /// Begins a print and reports Printing without waiting for it to finish; a later PrintWait
        /// complete command does the wait. Failures are recorded and the response is always queued.
        /// </summary>
        private void Print(List<QUARORO.Sci.Xml.ExceptionData> exceptions)
        {
            _loggerWorker.Trace(TRACENAME + "Print");
            State = "Busy";

            QUARORO.Sci.Xml.ResponseData responsedata = QUARORO.Sci.Xml.SolveVik.NewResponseData(_operationStart.Details.StartType);
            responsedata.OperationId = _operationStart.Details.OperationId;
            List<string> notifications = new List<string>();

            try
            {
                if (!this._scannerDetail.CapPrinter.Available)
                {
                    throw new QUARORO.Scanner.SciException(8288, "Error", "Scanner", "Print failed ([Unavailable])", "Operation cancelled");
                }

                // The single slot stays null when there is no print data, and the device receives
                // a null entry.
                object[] details = new object[1];
                if (!String.IsNullOrEmpty(_operationStart.Details.Print.Base64Data))
                {
                    details[0] = _operationStart.Details.Print.Base64Data;
                }

                ScannerOperationBegin(StartType.Print, details);

                IsDataLoss(StartType.Print, ref notifications, ref exceptions);
                // Printing is only a progress notification; PrintComplete comes from PrintWait.
                notifications.Add("Printing");

                State = "Idle";
            }
            catch (QUARORO.Scanner.SciException e)
            {
                _loggerWorker.LogError(TRACENAME + "Print Failed [Code: " + e.Code + "] [Description: " + e.Description + "] [Action: " + e.Action + "]");
                RecordException(e, ref exceptions);
            }

            responsedata.Scanner = GatherScannerData(ref exceptions);

            QueueResponse(ref responsedata, ref exceptions, ref notifications);
        }

        /// <summary>
        /// Waits for the signal button within the start timeout and reports SignalButton once the
        /// wait succeeds. Failures, including timeouts and stops, are recorded, and device status
        /// and the response follow on every path.
        /// </summary>
        private void PressSignalButton(List<QUARORO.Sci.Xml.ExceptionData> exceptions)
        {
            _loggerWorker.Trace(TRACENAME + "PressSignalButton");
            State = "Busy";

            QUARORO.Sci.Xml.ResponseData responsedata = QUARORO.Sci.Xml.SolveVik.NewResponseData(_operationStart.Details.StartType);
            responsedata.OperationId = _operationStart.Details.OperationId;
            List<string> notifications = new List<string>();
            Int32 waitinterval = Convert.ToInt32(_operationStart.Details.StartTimeout);

            try
            {
                if (!this._scannerDetail.CapSignalButton.Available)
                {
                    throw new QUARORO.Scanner.SciException(8304, "Error", "Scanner", "PressSignalButton failed ([Unavailable])", "Operation cancelled");
                }

                ScannerOperationBegin(StartType.PressSignalButton, null);

                WaitForOperation(StartType.PressSignalButton, waitinterval, ref notifications);
                // Added only after the wait succeeds; a timed-out wait leaves this notification
                // out.
                notifications.Add("SignalButton");

                State = "Idle";
            }
            catch (QUARORO.Scanner.SciException e)
            {
                _loggerWorker.LogError(TRACENAME + "PressSignalButton Failed [Code: " + e.Code + "] [Description: " + e.Description + "] [Action: " + e.Action + "]");
                RecordException(e, ref exceptions);
            }
            responsedata.Scanner = GatherScannerData(ref exceptions);

            QueueResponse(ref responsedata, ref exceptions, ref notifications);
        }

        /// <summary>
        /// Sends text to the device display in one begin call and reports DisplayComplete without
        /// waiting. Both a missing display capability and a non-Text display Id throw the same
        /// Unavailable error before anything is sent.
        /// </summary>
        private void Display(List<QUARORO.Sci.Xml.ExceptionData> exceptions)
        {
            _loggerWorker.Trace(TRACENAME + "Display");
            State = "Busy";

            QUARORO.Sci.Xml.ResponseData responsedata = QUARORO.Sci.Xml.SolveVik.NewResponseData(_operationStart.Details.StartType);
            responsedata.OperationId = _operationStart.Details.OperationId;
            List<string> notifications = new List<string>();

            try
            {
                if (!this._scannerDetail.CapDisplay.Available)
                {
                    throw new QUARORO.Scanner.SciException(8320, "Error", "Scanner", "Display failed ([Unavailable])", "Operation cancelled");
                }


                // Positional arguments for the device: clear flag, row, column, attribute, then
                // base64 data, in slots 0 to 4.
                object[] details = new object[5];

                // We only have text right now.
                if (!_operationStart.Details.Display.Id.Equals("Text"))
                {
                    throw new QUARORO.Scanner.SciException(8320, "Error", "Scanner", "Display '" + _operationStart.Details.Display.Id + "' failed ([Unavailable])", "Operation cancelled");
                }
                details[0] = _operationStart.Details.Display.Clear;
                details[1] = _operationStart.Details.Display.Row;
                details[2] = _operationStart.Details.Display.Col;
                details[3] = _operationStart.Details.Display.Attribute;
                details[4] = _operationStart.Details.Display.Base64Data;

                ScannerOperationBegin(StartType.Display, details);

                notifications.Add("DisplayComplete");

                State = "Idle";
            }
            catch (QUARORO.Scanner.SciException e)
            {
                _loggerWorker.LogError(TRACENAME + "Display Failed [Code: " + e.Code + "] [Description: " + e.Description + "] [Action: " + e.Action + "]");
                RecordException(e, ref exceptions);
            }

            responsedata.Scanner = GatherScannerData(ref exceptions);

            QueueResponse(ref responsedata, ref exceptions, ref notifications);
        }

        /// <summary>
        /// Runs a cleaning cycle whose kind comes from the start details. A PaperPath cycle feeds a
        /// document and waits for it. Roller cycles run for a fixed 5 s. When Execute is false only
        /// the end call runs, carrying the update date and counts. Failures are recorded and the
        /// response is always queued.
        /// </summary>
        private void RunCleanCycle(List<QUARORO.Sci.Xml.ExceptionData> exceptions)
        {
            _loggerWorker.Trace(TRACENAME + "RunCleanCycle");
            State = "Busy";

            // The response type is named from the enum rather than the start details, so it reads
            // CleanCycle whatever start type string was given.
            QUARORO.Sci.Xml.ResponseData responsedata = QUARORO.Sci.Xml.SolveVik.NewResponseData(StartType.CleanCycle.ToString());
            responsedata.OperationId = _operationStart.Details.OperationId;
            List<string> notifications = new List<string>();
            int feedrate = GetFeedRate(_operationStart.Details.StartType);
            Int32 waitinterval = Convert.ToInt32(_operationStart.Details.StartTimeout);

            try
            {
                // An unknown cycle type makes Enum.Parse throw a non-scanner exception, which
                // escapes this catch and is reported by ProcessOperation.
                CleanCycleType cleancycletype = (CleanCycleType)Enum.Parse(typeof(CleanCycleType), _operationStart.Details.CleanCycle.CycleType);
                // Slot 0 holds the cycle type, slot 2 the document count update and slot 3 the
                // cycle count update; slot 1 is reused below for resolution, cleaning time and
                // finally the update date.
                object[] scanobjects = new object[4];
                scanobjects[0] = cleancycletype.ToString();
                scanobjects[2] = _operationStart.Details.CleanCycle.UpdateDocCount;
                scanobjects[3] = _operationStart.Details.CleanCycle.UpdateCycleCount;

                // With Execute false no cleaning runs; only the end call below passes the update
                // date and counts.
                if (_operationStart.Details.CleanCycle.Execute)
                {
                    if (cleancycletype == CleanCycleType.PaperPath)
                    {
                        // Handle send doc detect
                        if (_operationStart.IsSendDocDetect())
                        {
                            _loggerWorker.Trace(TRACENAME + "RunCleanCycle - WaitForDocDetect");
                            WaitForDocDetect(StartType.CleanCycle, waitinterval, ref notifications);
                            notifications.Add("DocDetected");
                            responsedata.Scanner = GatherScannerData(ref exceptions);
                            QueueResponse(ref responsedata, ref exceptions, ref notifications);
                            notifications.Clear();
                            responsedata.Sequence++;
                        }

                        // PaperPath uses the normal image resolution for the cleaning document.
                        scanobjects[1] = _operationStart.Details.Image.Resolution;

                        ScannerOperationBegin(StartType.CleanCycle, scanobjects);

                        WaitForOperation(StartType.CleanCycle, waitinterval, ref notifications);
                        IsDoubleFeed(StartType.CleanCycle, ref notifications, ref exceptions);
                        responsedata.Item = GatherItemData(ref exceptions);
                        responsedata.Scanner = GatherScannerData(ref exceptions);
                    }
                    else if ((cleancycletype == CleanCycleType.MainRoller) || (cleancycletype == CleanCycleType.FeedRoller))
                    {
                        // Timed Cleanings
                        scanobjects[1] = 5000;
                        // Slot 1 carries the 5000 ms duration for the timed roller cleanings.
                        ScannerOperationBegin(StartType.CleanCycle, scanobjects);
                        // Blocks this worker for the same 5000 ms handed to the device, with no
                        // stop check during the sleep.
                        System.Threading.Thread.Sleep(5000);
                    }
                }

                // Slot 1 now carries the update date for the end call, replacing the resolution or
                // duration used at begin.
                scanobjects[1] = _operationStart.Details.CleanCycle.UpdateDate;
                ScannerOperationEnd(StartType.CleanCycle, scanobjects);

                notifications.Add("CleanCycleComplete");

                State = "Idle";
            }
            catch (QUARORO.Scanner.SciException e)
            {
                _loggerWorker.LogError(TRACENAME + "RunCleanCycle Failed [Code: " + e.Code + "] [Description: " + e.Description + "] [Action: " + e.Action + "]");
                IsHopperEmpty(ref notifications);
                RecordException(e, ref exceptions);
            }

            QueueResponse(ref responsedata, ref exceptions, ref notifications);
        }

        /// <summary>
        /// Releases the held decision item with accept. It applies complete-command overrides for
        /// IRN, MICR line, merchant, owner code, amount, virtual endorsement, physical endorsement
        /// and frank. When any of these change the item's metadata, it regathers the images. The
        /// stored _decisionResponse is then queued again under the next sequence.
        /// </summary>
        private string DecisionItemAccept(List<QUARORO.Sci.Xml.ExceptionData> exceptions)
        {
            _loggerWorker.Trace(TRACENAME + "DecisionItemAccept");

            // The same Hold capability check as ScanDecision, repeated because accept and reject
            // arrive as separate commands.
            if (!this._scannerDetail.CapEndpoint.Detail.Contains("Hold"))
            {
                throw new QUARORO.Scanner.SciException(8224, "Error", "Scanner", "ScanDecisionItem failed ([Unavailable])", "Operation cancelled");
            }

            List<string> notifications = new List<string>();
            notifications.Add("Accepted");
            // The held response still carries [Hold]; removing it means the re-queued response
            // shows only the decision and later events.
            _decisionResponse.Notifications = _decisionResponse.Notifications.Replace("[Hold]", string.Empty);
            _decisionResponse.OperationId = _operationComplete.Details.OperationId;
            // One step up from the response queued by ScanDecision, so the client sees the accept
            // as a newer message for the same item.
            _decisionResponse.Sequence++;


            // Set when any override changes the metadata printed into images, which then triggers
            // new buffer ids and a regathering of all enabled image surfaces below.
            bool gathernewinfo = false;
            QUARORO.Sci.Xml.ImageDetail imdetail = _operationStart.Details.Image;

            // By default the merchant/ownercode come from the scan details
            // However if there is a complete image details modify merchant/ownercode
            string amount = string.Empty;

            // Frank settings default to the start details and are overridden only when the
            // complete command supplies its own.
            QUARORO.Sci.Xml.FrankDetail frankdetail = _operationStart.Details.Frank;

            QUARORO.Sci.Xml.PhysicalEndorsementDetail physicalendorsement = null;

            QUARORO.Sci.Xml.VirtualEndorsementDetail virtualendorsement = _operationStart.Details.VirtualEndorsement;

            // A start-command physical endorsement is used only when it is enabled and aimed at
            // the trailing edge; other edges are printed during the feed by BeginNewItemScan.
            if (_operationStart.Details.PhysicalEndorsement != null)
            {
                if (_operationStart.Details.PhysicalEndorsement.Enabled && _operationStart.Details.PhysicalEndorsement.ReferenceEdge.Equals("Trail"))
                {
                    physicalendorsement = _operationStart.Details.PhysicalEndorsement;
                }
            }

            // A complete-command endorsement for the trailing edge wins over the start one, even
            // when its Enabled flag is false.
            if (_operationComplete.Details.PhysicalEndorsement != null)
            {
                if (_operationComplete.Details.PhysicalEndorsement.ReferenceEdge.Equals("Trail"))
                {
                    physicalendorsement = _operationComplete.Details.PhysicalEndorsement;
                }
            }

            // apply physical wildcards to a copy of the correct physical endorsement... trailedge,
            // so the wildcards stay in the start and complete details they came from.
            if (physicalendorsement != null)
                physicalendorsement = new QUARORO.Sci.Xml.PhysicalEndorsementDetail { Enabled = physicalendorsement.Enabled, ReferenceEdge = physicalendorsement.ReferenceEdge, XOffset = physicalendorsement.XOffset, Type = physicalendorsement.Type, Data = physicalendorsement.Data };
            // Wildcards take the held item's own IRN and count, so an endorsement printed now
            // matches the reference scanned earlier.
            ApplyPhysicalEndorsementWildCards(ref physicalendorsement, _decisionResponse.Item.Irn, _decisionResponse.Item.Count);

            if (_operationComplete.Details.Frank != null)
            {
                frankdetail = _operationComplete.Details.Frank;
            }



            // We modified the MetaData for operation complete then update image data
            if (_operationComplete.Details.MetaData != null)
            {
                if (!String.IsNullOrEmpty(_operationComplete.Details.MetaData.Irn))
                {
                    // A new IRN counts as new info only when it differs from the held one; either
                    // way the held item takes the new value.
                    if (!_decisionResponse.Item.Irn.Equals(_operationComplete.Details.MetaData.Irn))
                    {
                        gathernewinfo = true;
                    }
                    _decisionResponse.Item.Irn = _operationComplete.Details.MetaData.Irn;

                }

                // MICR line overrides apply only when MICR was enabled for the scan.
                if (_operationStart.Details.Micr.Enabled)
                {
                    if (!String.IsNullOrEmpty(_operationComplete.Details.MetaData.Micrline))
                    {
                        if (!_decisionResponse.Micr.MicrLine.Equals(_operationComplete.Details.MetaData.Micrline))
                        {
                            gathernewinfo = true;
                        }
                        _decisionResponse.Micr.MicrLine = _operationComplete.Details.MetaData.Micrline;
                    }
                }

                // Merchant and owner code are written into the start image details; a null
                // override keeps the scanned value.
                if (_operationComplete.Details.MetaData.Merchant != null)
                {
                    if (!imdetail.Merchant.Equals(_operationComplete.Details.MetaData.Merchant))
                    {
                        gathernewinfo = true;
                    }
                    imdetail.Merchant = _operationComplete.Details.MetaData.Merchant;
                }
                if (_operationComplete.Details.MetaData.Ownercode != null)
                {
                    if (!_operationComplete.Details.MetaData.Ownercode.Equals(imdetail.Ownercode))
                    {
                        gathernewinfo = true;
                    }
                    imdetail.Ownercode = _operationComplete.Details.MetaData.Ownercode;
                }
                // Any non-empty amount counts as new info, because the images were gathered with
                // an empty amount.
                if (!String.IsNullOrEmpty(_operationComplete.Details.MetaData.Amount))
                {
                    gathernewinfo = true;
                    amount = _operationComplete.Details.MetaData.Amount;
                }
                // A supplied virtual endorsement always forces regathering, even if it equals the
                // one used at scan time.
                if (_operationComplete.Details.MetaData.VirtualEndorsement != null)
                {
                    gathernewinfo = true;
                    virtualendorsement = _operationComplete.Details.MetaData.VirtualEndorsement;
                }
            }

            try
            {
                byte bufferid = 0;

                int resolution = 0;
                // Device arguments in order: accept flag, resolution, buffer ids, physical
                // endorsement and frank; reject sends false, 0, 0, null, null.
                object[] completedetails = new object[] { true, resolution, bufferid, physicalendorsement, frankdetail };
                if (gathernewinfo)
                {
                    // Buffer ids are requested only when images must be regathered; otherwise 0
                    // tells the device no buffers are needed.
                    completedetails[2] = GetOperationBufferIds(ref resolution);
                }

                // The device acts on the held item before the sensor checks, which then report
                // conditions seen after release.
                ScannerOperationComplete(StartType.ScanDecisionItem, completedetails);
                IsHopperEmpty(ref notifications);
                IsDoubleFeed(StartType.ScanDecisionItem, ref notifications, ref exceptions);
                IsDataLoss(StartType.ScanDecisionItem, ref notifications, ref exceptions);

                // When the CompleteOperation returns new meta data
                // then update the image data with the latest meta data info.
                if (gathernewinfo)
                {
                    // Metadata rebuilt from the merged values, for the images regathered below.
                    QUARORO.Sci.Xml.MetaDataDetail metadatadetail = new QUARORO.Sci.Xml.MetaDataDetail();

                    metadatadetail.Irn = _decisionResponse.Item.Irn;
                    metadatadetail.Merchant = imdetail.Merchant;
                    metadatadetail.Ownercode = imdetail.Ownercode;
                    metadatadetail.Micrline = GetMicrline(_decisionResponse.Micr);
                    metadatadetail.VirtualEndorsement = virtualendorsement;
                    metadatadetail.Amount = amount;

                    if (_operationStart.IsGatherImageFront)
                    {
                        // Each surface gets its own copy of the endorsement. With surfaces Both,
                        // NewVirtualEndorsement enables it only for the back, so the front image
                        // is regathered without it.
                        metadatadetail.VirtualEndorsement = NewVirtualEndorsement(virtualendorsement, _operationStart.Details.Image.Surfaces, "Front", metadatadetail.Irn);
                        _decisionResponse.ImageFront = GatherImageData(imdetail, "Front", metadatadetail, ref exceptions, ref notifications);
                    }
                    if (_operationStart.IsGatherImageBack)
                    {
                        metadatadetail.VirtualEndorsement = NewVirtualEndorsement(virtualendorsement, _operationStart.Details.Image.Surfaces, "Back", metadatadetail.Irn);
                        _decisionResponse.ImageBack = GatherImageData(imdetail, "Back", metadatadetail, ref exceptions, ref notifications);
                    }

                    if (_operationStart.IsGatherAuxImageFront)
                    {
                        metadatadetail.VirtualEndorsement = NewVirtualEndorsement(virtualendorsement, _operationStart.Details.AuxImage.Surfaces, "Front", metadatadetail.Irn);
                        _decisionResponse.AuxImageFront = GatherImageData(_operationStart.Details.AuxImage, "AuxFront", metadatadetail, ref exceptions, ref notifications);
                    }
                    if (_operationStart.IsGatherAuxImageBack)
                    {
                        metadatadetail.VirtualEndorsement = NewVirtualEndorsement(virtualendorsement, _operationStart.Details.AuxImage.Surfaces, "Back", metadatadetail.Irn);
                        _decisionResponse.AuxImageBack = GatherImageData(_operationStart.Details.AuxImage, "AuxBack", metadatadetail, ref exceptions, ref notifications);
                    }
                }

                ScannerOperationEnd(StartType.ScanDecisionItem, null);
                State = "Idle";
            }
            catch (QUARORO.Scanner.SciException e)
            {
                _loggerWorker.LogWarning(TRACENAME + "DecisionItemAccept Failed " + " [Description: " + e.Description + "] [Action: " + e.Action + "]");
                RecordException(e, ref exceptions);
            }

            _decisionResponse.Scanner = GatherScannerData(ref exceptions);

            QueueResponse(ref _decisionResponse, ref exceptions, ref notifications);

            // Failed only when this call or an earlier step left the Error state; warnings and
            // recovered timeouts still give Success.
            return (State.Equals("Error") ? "Failed" : "Success");
        }

        /// <summary>
        /// Releases the held decision item with reject, sending no endorsement or frank. The stored
        /// response is queued again under the next sequence with Rejected and any sensor
        /// notifications.
        /// </summary>
        private string DecisionItemReject(List<QUARORO.Sci.Xml.ExceptionData> exceptions)
        {
            _loggerWorker.Trace(TRACENAME + "DecisionItemReject");

            if (!this._scannerDetail.CapEndpoint.Detail.Contains("Hold"))
            {
                throw new QUARORO.Scanner.SciException(8224, "Error", "Scanner", "ScanDecisionItem failed ([Unavailable])", "Operation cancelled");
            }

            List<string> notifications = new List<string>();
            notifications.Add("Rejected");
            _decisionResponse.Notifications = _decisionResponse.Notifications.Replace("[Hold]", string.Empty);
            _decisionResponse.Sequence++;

            try
            {
                // Reject arguments mirror accept: false flag, resolution 0, buffer ids 0, and no
                // physical endorsement or frank.
                ScannerOperationComplete(StartType.ScanDecisionItem, new object[] { false, 0, (byte)0, null, null });

                IsHopperEmpty(ref notifications);
                IsDoubleFeed(StartType.ScanDecisionItem, ref notifications, ref exceptions);
                IsDataLoss(StartType.ScanDecisionItem, ref notifications, ref exceptions);

                ScannerOperationEnd(StartType.ScanDecisionItem, null);
                State = "Idle";
            }
            catch (QUARORO.Scanner.SciException e)
            {
                _loggerWorker.LogWarning(TRACENAME + "DecisionItemReject Failed" + " [Description: " + e.Description + "] [Action: " + e.Action + "]");
                RecordException(e, ref exceptions);
            }

            _decisionResponse.Scanner = GatherScannerData(ref exceptions);

            QueueResponse(ref _decisionResponse, ref exceptions, ref notifications);

            return (State.Equals("Error") ? "Failed" : "Success");
        }

        /// <summary>
        /// Recovers the single-item scan path, then MSR and printer when the cached detail says
        /// they exist. A recovery failure sets Error and adds an entry when a list was given. A
        /// blocking abort also queues an ErrorAck response with current device status.
        /// </summary>
        private string AbortOperation(bool block, List<QUARORO.Sci.Xml.ExceptionData> exceptions)
        {
            _loggerWorker.Trace(TRACENAME + "AbortOperation - block " + block.ToString());
            try
            {
                // Single-item recovery always runs, whatever operation was started.
                ScannerOperationRecover(StartType.ScanSingleItem);

                if (this._scannerDetail.CapMsr.Available)
                {
                    ScannerOperationRecover(StartType.SwipeMsrCard);
                }

                if (this._scannerDetail.CapPrinter.Available)
                {
                    ScannerOperationRecover(StartType.Print);
                }

                State = "Idle";
            }
            catch (QUARORO.Scanner.SciException e)
            {
                _loggerWorker.LogError("AbortOperation", TRACENAME + "AbortOperation failed [Message: " + e.Description + "] [Action: " + e.Action + "]");
                if (exceptions != null)
                {
                    exceptions.Add(QUARORO.Sci.Xml.SolveVik.CreateExceptionData(e.Number, e.Level, e.Code, e.Description, e.Action));
                }
                State = "Error";
            }

            // Only blocking aborts report back; Disconnect's non-blocking abort stays silent.
            if (block)
            {
                var responsedata = QUARORO.Sci.Xml.SolveVik.NewResponseData("AckError");
                List<string> notifications = new List<string>();
                notifications.Add("ErrorAck");
                responsedata.Scanner = GatherScannerData(ref exceptions);
                QueueResponse(ref responsedata, ref exceptions, ref notifications);
            }

            return (State.Equals("Error") ? "Failed" : "Success");
        }

        /// <summary>
        /// Acts only while Busy. A held decision item is rejected, and any other busy operation is
        /// simply marked Idle without a device call. A waiting operation is interrupted only
        /// through the shared stop event.
        /// </summary>
        private string StopOperation(List<QUARORO.Sci.Xml.ExceptionData> exceptions)
        {
            string result = "Success";

            if (_state.Equals("Busy"))
            {
                if (_operationStart.Details.StartType.Equals("ScanDecisionItem"))
                {
                    result = DecisionItemReject(exceptions);
                }

                // Reject may already have moved the state to Idle or Error; only a state still
                // Busy is forced back to Idle.
                if (_state.Equals("Busy"))
                {
                    _state = "Idle";
                }
            }

            return result;
        }

        /// <summary>
        /// Recovers the device for the current start type, named by its string, and sets Idle or,
        /// if recovery fails, Error. With sendresponse it also queues an ErrorAck response;
        /// RecordException calls it without one after timeouts and stops.
        /// </summary>
        private string AckError(List<QUARORO.Sci.Xml.ExceptionData> exceptions, bool sendresponse)
        {
            _loggerWorker.Trace(TRACENAME + "AckError - State: " + State);

            try
            {
                // Start types without a case, such as Display or CleanCycle variants not listed,
                // skip recovery and still end in Idle.
                switch (_operationStart.Details.StartType)
                {
                    case "CleanCycle":
                        ScannerOperationRecover(StartType.CleanCycle);
                        break;
                    case "ScanSingleItem":
                        ScannerOperationRecover(StartType.ScanSingleItem);
                        break;
                    case "ScanBatchItems":
                        ScannerOperationRecover(StartType.ScanBatchItems);
                        break;
                    case "ScanDecisionItem":
                        ScannerOperationRecover(StartType.ScanDecisionItem);
                        break;
                    case "ScanIdCard":
                        ScannerOperationRecover(StartType.ScanIdCard);
                        break;
                    case "SwipeMsrCard":
                        ScannerOperationRecover(StartType.SwipeMsrCard);
                        break;
                    case "Print":
                        ScannerOperationRecover(StartType.Print);
                        break;
                    // Maintenance and signal-button operations have nothing to recover on the
                    // device.
                    case "Maintenance":
                        break;
                    case "PressSignalButton":
                        break;
                }
                State = "Idle";
            }
            catch (QUARORO.Scanner.SciException e)
            {
                exceptions.Add(QUARORO.Sci.Xml.SolveVik.CreateExceptionData(e.Number, e.Level, e.Code, e.Description, e.Action));
                _loggerWorker.LogError("AckError", TRACENAME + "AckError failed [Description: " + e.Description + "] [Action: " + e.Action + "]");
                State = "Error";
            }

            if (sendresponse)
            {
                List<string> notifications = new List<string>(1);
                notifications.Add("ErrorAck");

                var responsedata = QUARORO.Sci.Xml.SolveVik.NewResponseData(_operationStart.Details.StartType);
                // The operation id comes from the complete details, which only an accept updates;
                // otherwise it is whatever Initialize or the last accept left there.
                responsedata.OperationId = _operationComplete.Details.OperationId;
                responsedata.Scanner = GatherScannerData(ref exceptions);
                QueueResponse(ref responsedata, ref exceptions, ref notifications);
            }

            return (State.Equals("Error") ? "Failed" : "Success");
        }

        /// <summary>
        /// Waits one slice of waitinterval ms for a started print to finish and reports
        /// PrintComplete on success. A timeout is recorded without acknowledgement, so the state
        /// stays Busy and the call still returns Success; other errors set Error and return Failed.
        /// </summary>
        private string PrintWait(int waitinterval, List<QUARORO.Sci.Xml.ExceptionData> exceptions)
        {
            _loggerWorker.Trace(TRACENAME + "PrintWait");
            State = "Busy";

            QUARORO.Sci.Xml.ResponseData responsedata = QUARORO.Sci.Xml.SolveVik.NewResponseData(_operationStart.Details.StartType);
            responsedata.OperationId = _operationStart.Details.OperationId;
            List<string> notifications = new List<string>();

            try
            {
                if (!this._scannerDetail.CapPrinter.Available)
                {
                    throw new QUARORO.Scanner.SciException(8288, "Error", "Scanner", "Print failed ([Unavailable])", "Operation cancelled");
                }

                // waitinterval is an arg
                ScannerOperationWait(StartType.Print, waitinterval, 0, 0);
                notifications.Add("PrintComplete");

                State = "Idle";
            }
            catch (QUARORO.Scanner.SciException e)
            {
                _loggerWorker.LogWarning(TRACENAME + "PrintWait Failed [Code: " + e.Code + "] [Description: " + e.Description + "] [Action: " + e.Action + "]");
                // The false flag skips AckError for timeouts and stops, so a print still in
                // progress is not recovered away.
                RecordException(e, ref exceptions, false);
            }

            responsedata.Scanner = GatherScannerData(ref exceptions);

            QueueResponse(ref responsedata, ref exceptions, ref notifications);

            return (State.Equals("Error") ? "Failed" : "Success");
        }

        /// <summary>
        /// Applies maintenance XML: the serial number must match the cached detail, then licenses
        /// and diagnostics are applied in that order. Failures become entries in a local list, not
        /// the caller's. The state always returns to Idle and a response is always queued.
        /// </summary>
        private void Maintenance(string maintenancexml)
        {
            _loggerWorker.Trace(TRACENAME + "Maintenance" + Environment.NewLine + maintenancexml);
            State = "Busy";

            List<string> notifications = new List<string>();
            // Maintenance collects its own exceptions, so entries added here never reach the list
            // ProcessOperation created.
            List<QUARORO.Sci.Xml.ExceptionData> exceptions = new List<QUARORO.Sci.Xml.ExceptionData>();
            QUARORO.Sci.Xml.ResponseData responsedata = QUARORO.Sci.Xml.SolveVik.NewResponseData(_operationStart.Details.StartType);
            responsedata.OperationId = _operationStart.Details.OperationId;

            try
            {
                // Malformed XML throws a non-scanner exception that escapes both catches below and
                // is reported by ProcessOperation.
                QUARORO.Sci.Xml.MaintenanceDetail maintenancedetail = (QUARORO.Sci.Xml.MaintenanceDetail)QUARORO.Sci.Xml.SolveVik.DeserializeObject(maintenancexml, typeof(QUARORO.Sci.Xml.MaintenanceDetail));

                // Maintenance XML meant for another scanner is refused as a warning before
                // anything changes.
                if (!maintenancedetail.ScannerSerialNumber.Equals(_scannerDetail.MetaSerialNumber))
                {
                    throw new QUARORO.Scanner.SciException(0x0200, "Warning", "Scanner", "Maintenance failed (Scanner Serial Number)", "Operation cancelled");
                }

                if (maintenancedetail.Licenses != null)
                {
                    MaintainLicenses(maintenancedetail.Licenses, ref exceptions, ref notifications);
                }

                if (maintenancedetail.Diagnostics != null)
                {
                    MaintainDiagnostics(ref responsedata, maintenancedetail.Diagnostics, ref exceptions, ref notifications);
                }

                // Reloaded after licenses or diagnostics may have changed the device's reported
                // capabilities.
                _scannerDetail = _scannerDevice.ScannerDetail;
            }
            catch (QUARORO.Scanner.SciException e)
            {
                exceptions.Add(QUARORO.Sci.Xml.SolveVik.CreateExceptionData(e.Number, e.Level, e.Code, e.Description, e.Action));
            }
            catch (QUARORO.Scanner.ScannerException e)
            {
                _loggerWorker.LogWarning(TRACENAME + "Maintenance Failed" + " [Message: " + e.Message + "] [Action: " + e.Action + "]");
                Int32 code = 8192;
                exceptions.Add(QUARORO.Sci.Xml.SolveVik.CreateExceptionData(code, "Error", "Scanner", "Maintenance failed (" + e.Message + ")", e.Action));
            }

            responsedata.Scanner = GatherScannerData(ref exceptions);
            State = "Idle";
            QueueResponse(ref responsedata, ref exceptions, ref notifications);
        }

        /// <summary>
        /// Applies each license separately; a failing one adds a warning and the rest are still
        /// tried. Each success refreshes the cached license list and adds an IdLicenseChanged
        /// notification.
        /// </summary>
        private void MaintainLicenses(QUARORO.Sci.Xml.LicenseDetail[] licenses, ref List<QUARORO.Sci.Xml.ExceptionData> exceptions, ref List<string> notifications)
        {
            _loggerWorker.Trace(TRACENAME + "MaintainLicenses");

            foreach (QUARORO.Sci.Xml.LicenseDetail license in licenses)
            {
                try
                {
                    _scannerDevice.License(license.Id, license.Code);
                    // Updating the cached list at once lets feed-rate and OCR license checks see
                    // the new license without reloading the whole detail.
                    this._scannerDetail.MetaLicenses = _scannerDevice.Configuration.Licenses;
                    notifications.Add(license.Id + "LicenseChanged");
                }
                catch (QUARORO.Scanner.ScannerException e)
                {
                    exceptions.Add(QUARORO.Sci.Xml.SolveVik.CreateExceptionData(0x0201, "Warning", "Scanner", "Maintenance failed (License: " + e.Message + ")", e.Action));
                }
            }
        }

        /// <summary>
        /// Runs each diagnostic and collects every returned base64 block into
        /// responsedata.Diagnostics. A failing diagnostic adds a warning and the rest continue.
        /// </summary>
        private void MaintainDiagnostics(ref QUARORO.Sci.Xml.ResponseData responsedata, QUARORO.Sci.Xml.DiagnosticDetail[] diagnosticdetails, ref List<QUARORO.Sci.Xml.ExceptionData> exceptions, ref List<string> notifications)
        {
            _loggerWorker.Trace(TRACENAME + "MaintainDiagnostics");
            List<QUARORO.Sci.Xml.DiagnosticData> diagnostics = new List<QUARORO.Sci.Xml.DiagnosticData>();

            foreach (QUARORO.Sci.Xml.DiagnosticDetail diagnostic in diagnosticdetails)
            {
                try
                {
                    // The notification is added before the device call, so a diagnostic that fails
                    // is still listed.
                    notifications.Add(diagnostic.Id + " - " + diagnostic.Action);
                    // Id and action are trimmed before going to the device; a null result means
                    // the diagnostic returned no data.
                    string[] base64data = _scannerDevice.IssueDiagnostic(diagnostic.Trace, diagnostic.Id.Trim(), diagnostic.Action.Trim(), diagnostic.Address, diagnostic.Base64Data);
                    if (base64data != null)
                    {
                        foreach (string s in base64data)
                        {
                            _loggerWorker.Trace(TRACENAME + "MaintainDiagnostics - create response " + s.Length.ToString());
                            QUARORO.Sci.Xml.DiagnosticData data = new QUARORO.Sci.Xml.DiagnosticData();
                            data.Base64Data = s;
                            diagnostics.Add(data);
                        }
                    }
                }
                catch (QUARORO.Scanner.ScannerException e)
                {
                    exceptions.Add(QUARORO.Sci.Xml.SolveVik.CreateExceptionData(QUARORO.Scanner.SciExceptionNumber.ScannerWarningMaintenanceDiagnostic, "Warning", "Scanner", "Maintenance failed (Diagnostic: " + e.Message + ")", e.Action));
                }
            }
            responsedata.Diagnostics = GatherDiagnosticsData(diagnostics);
        }

        /// <summary>
        /// An empty XML reloads the detail and re-initializes the start details from the device
        /// configuration. Otherwise the XML is merged with start type None and the merged details
        /// become the stored baseline. Returns Failed when the list holds any entry afterwards,
        /// including entries that were already in it.
        /// </summary>
        private string SetBaselineOperation(string operationxml, List<QUARORO.Sci.Xml.ExceptionData> exceptions)
        {
            _loggerWorker.Trace(TRACENAME + "SetBaselineOperation" + Environment.NewLine + operationxml); ;

            if (String.IsNullOrEmpty(operationxml))
            {
                _scannerDetail = _scannerDevice.ScannerDetail;
                _operationStart.Initialize(_scannerDevice.Configuration, ref _scannerDetail);
            }
            else
            {
                _operationStart.Update("None", operationxml, ref exceptions);
                _operationStart.BaselineStartOperationDetail = _operationStart.Details;
            }

            return (exceptions.Count > 0 ? "Failed" : "Success");
        }

        /// <summary>
        /// Clears a stop left set by an earlier operation, so the stop event only affects the
        /// operation that starts next.
        /// </summary>
        private void ResetStopSignal()
        {
            // possibly an operation may exit without a Stop, so always do a signal reset before an operation
            if (_signalStop.WaitOne(0))
            {
                _loggerWorker.Trace(TRACENAME + "_signalStop RESET");
                _signalStop.Reset();
            }
        }

        /// <summary>
        /// Builds the device bitmask of data buffers to deliver and the highest resolution needed,
        /// for item scan start types only; other types give 0 and resolution 0. Bits: 0x01 front
        /// and 0x02 back image, 0x04 and 0x08 the aux surfaces, 0x10 MICR, 0x20 for a Raw font,
        /// 0x40 for OCR or an E13b font.
        /// </summary>
        private byte GetOperationBufferIds(ref int resolution)
        {
            _loggerWorker.Trace(TRACENAME + "GetOperationBufferIds");
            byte operationbufferids = 0;
            resolution = 0;

            if (_operationStart.Details.StartType.Equals(StartType.ScanSingleItem.ToString()) ||
                _operationStart.Details.StartType.Equals(StartType.ScanBatchItems.ToString()) ||
                _operationStart.Details.StartType.Equals(StartType.ScanDecisionItem.ToString()) ||
                _operationStart.Details.StartType.Equals(StartType.ScanIdCard.ToString()))
            {
                if (_operationStart.Details.Image.Enabled)
                {
                    if (_operationStart.Details.Image != null)
                    {
                        resolution = _operationStart.Details.Image.Resolution;

                        // For example, surfaces Both with OCR enabled, plus E13b MICR below, gives
                        // 0x01|0x02|0x40|0x10 = 0x53.
                        if (_operationStart.Details.Image.Surfaces.Equals("Both"))
                        {
                            operationbufferids |= 0x01;
                            operationbufferids |= 0x02;
                            if (_operationStart.Details.Image.Ocr != null)
                            {
                                if (_operationStart.Details.Image.Ocr.Enabled)
                                {
                                    operationbufferids |= 0x40;
                                }
                            }
                        }
                        else if (_operationStart.Details.Image.Surfaces.Equals("Front"))
                        {
                            operationbufferids |= 0x01;
                            if (_operationStart.Details.Image.Ocr != null)
                            {
                                if (_operationStart.Details.Image.Ocr.Enabled)
                                {
                                    operationbufferids |= 0x40;
                                }
                            }
                        }
                        else if (_operationStart.Details.Image.Surfaces.Equals("Back"))
                        {
                            operationbufferids |= 0x02;
                        }
                    }
                }

                if (_operationStart.Details.AuxImage != null)
                {
                    if (_operationStart.Details.AuxImage.Enabled)
                    {
                        // The request uses the higher of the main and aux resolutions, for example
                        // 200 and 300 gives 300.
                        resolution = Math.Max(resolution, _operationStart.Details.AuxImage.Resolution);

                        if (_operationStart.Details.AuxImage.Surfaces.Equals("Both"))
                        {
                            operationbufferids |= 0x04;
                            operationbufferids |= 0x08;
                        }
                        else if (_operationStart.Details.AuxImage.Surfaces.Equals("Front"))
                        {
                            operationbufferids |= 0x04;
                        }
                        else if (_operationStart.Details.AuxImage.Surfaces.Equals("Back"))
                        {
                            operationbufferids |= 0x08;
                        }
                    }
                }

                // ID card scans never request MICR buffers, matching ScanIdCard switching MICR
                // off.
                if (!_operationStart.Details.StartType.Equals(StartType.ScanIdCard.ToString()))
                {
                    if (_operationStart.Details.Micr.Enabled)
                    {
                        operationbufferids |= 0x10;

                        // E13b and OCR share 0x40, so either one sets the same bit.
                        if (_operationStart.Details.Micr.Font.Equals("E13b"))
                        {
                            operationbufferids |= 0x40;
                        }
                        else if (_operationStart.Details.Micr.Font.Equals("Raw"))
                        {
                            operationbufferids |= 0x20;
                        }
                    }
                }
            }

            _loggerWorker.Trace(TRACENAME + "GetDeviceOperationId - " + _operationStart.Details.StartType + " 0x" + operationbufferids.ToString("X2"));
            return operationbufferids;
        }

        /// <summary>
        /// Replaces wildcards in an enabled, non-empty physical endorsement text, upper-casing it
        /// first for the Bold type. Missing, disabled or empty endorsements are left alone. The ref
        /// parameter lets the caller see the changed Data.
        /// </summary>
        private void ApplyPhysicalEndorsementWildCards(ref QUARORO.Sci.Xml.PhysicalEndorsementDetail endorsementdetail, string irn, int count)
        {
            if (endorsementdetail == null)
            {
                _loggerWorker.Trace(TRACENAME + "ApplyPhysicalEndorsementWildCards - No physical endorsement");
                return;
            }
            if (!endorsementdetail.Enabled)
            {
                _loggerWorker.Trace(TRACENAME + "ApplyPhysicalEndorsementWildCards - No physical endorsement");
                return;
            }
            if (endorsementdetail.Data == null)
            {
                _loggerWorker.Trace(TRACENAME + "ApplyPhysicalEndorsementWildCards - No physical endorsement");
                return;
            }
            if (endorsementdetail.Data.Length == 0)
            {
                _loggerWorker.Trace(TRACENAME + "ApplyPhysicalEndorsementWildCards - No physical endorsement");
                return;
            }

            // Upper-casing comes before substitution, so lower-case text becomes upper case while
            // the upper-case wildcard tokens still match.
            if (endorsementdetail.Type.Equals("Bold"))
            {
                endorsementdetail.Data = endorsementdetail.Data.ToUpper();
            }

            endorsementdetail.Data = ApplyWildCards(endorsementdetail.Data, irn, count);

            _loggerWorker.Trace(TRACENAME + "ApplyPhysicalEndorsementWildCards - physical endorsement [" + endorsementdetail.Data + "]");
        }

        /// <summary>
        /// Makes a surface-specific copy of a virtual endorsement, enabled only for the surface it
        /// belongs on. A non-logo copy also has its wildcards filled with the IRN and the device's
        /// current item count. A null original gives a disabled endorsement.
        /// </summary>
        private QUARORO.Sci.Xml.VirtualEndorsementDetail NewVirtualEndorsement(QUARORO.Sci.Xml.VirtualEndorsementDetail originalendorsementdetail, string surfaces, string surface, string irn)
        {
            QUARORO.Sci.Xml.VirtualEndorsementDetail newendorsement = new QUARORO.Sci.Xml.VirtualEndorsementDetail();

            if (originalendorsementdetail == null)
            {
                newendorsement.Enabled = false;
            }
            else
            {
                newendorsement.Enabled = originalendorsementdetail.Enabled;
                if (originalendorsementdetail.Enabled)
                {
                    // An endorsement goes on the back for surfaces Both or Back, and on the front
                    // only for Front. For example, with Both the Front call gives disabled and the
                    // Back call enabled.
                    newendorsement.Enabled = ((surfaces.Equals("Both") || surfaces.Equals("Back")) && surface.Equals("Back")) || (surfaces.Equals("Front") && surface.Equals("Front"));
                }

                if (newendorsement.Enabled)
                {
                    newendorsement.Base64Data = originalendorsementdetail.Base64Data;
                    newendorsement.Orientation = originalendorsementdetail.Orientation;
                    newendorsement.ReferenceEdge = originalendorsementdetail.ReferenceEdge;
                    newendorsement.Type = originalendorsementdetail.Type;
                    newendorsement.XLength = originalendorsementdetail.XLength;
                    newendorsement.XOffset = originalendorsementdetail.XOffset;
                    newendorsement.YLength = originalendorsementdetail.YLength;
                    newendorsement.YOffset = originalendorsementdetail.YOffset;

                    // Logo endorsements carry image data rather than text, so wildcard replacement
                    // is skipped for them.
                    if (!newendorsement.Type.Equals("Logo"))
                    {
                        ApplyVirtualEndorsementWildCards(ref newendorsement, irn, _scannerDevice.ItemScanCount);
                    }
                }
            }

            return newendorsement;
        }

        /// <summary>
        /// Decodes the endorsement's base64 text as ASCII, fills the wildcards and stores the text
        /// encoded again. Null, disabled or empty endorsements are left unchanged.
        /// </summary>
        private void ApplyVirtualEndorsementWildCards(ref QUARORO.Sci.Xml.VirtualEndorsementDetail endorsementdetail, string irn, int count)
        {
            if (endorsementdetail == null)
            {
                _loggerWorker.Trace(TRACENAME + "ApplyVirtualEndorsementWildCards - No virtual endorsement");
                return;
            }
            if (endorsementdetail.Enabled != true)
            {
                _loggerWorker.Trace(TRACENAME + "ApplyVirtualEndorsementWildCards - No virtual endorsement");
                return;
            }

            if (endorsementdetail.Base64Data == null)
            {
                _loggerWorker.Trace(TRACENAME + "ApplyVirtualEndorsementWildCards - No virtual endorsement");
                return;
            }

            if (endorsementdetail.Base64Data.Length == 0)
            {
                _loggerWorker.Trace(TRACENAME + "ApplyVirtualEndorsementWildCards - No virtual endorsement");
                return;
            }

            // Every space is treated as '+' before decoding; this does not depend on where the
            // spaces came from.
            byte[] bytes = Convert.FromBase64String(endorsementdetail.Base64Data.Replace(" ", "+"));
            string endorsementtext = Encoding.ASCII.GetString(bytes);


            endorsementtext = ApplyWildCards(endorsementtext, irn, count);

            bytes = Encoding.ASCII.GetBytes(endorsementtext);
            endorsementdetail.Base64Data = System.Convert.ToBase64String(bytes);

            _loggerWorker.Trace(TRACENAME + "ApplyVirtualEndorsementWildCards - virtual endorsement [" + endorsementtext + "]");
        }

        /// <summary>
        /// Fills the fixed wildcards from local time and the given values. For example, count 42
        /// gives [SEQUENCE] = 42 with no padding, and [DATE] and [TIME] use yyyyMMdd and HHmmss.
        /// [USERSEQUENCE] variants are handled last.
        /// </summary>
        private string ApplyWildCards(string endorsementtext, string irn, int count)
        {
            endorsementtext = endorsementtext.Replace("[IRN]", irn);
            // [DATE] and [TIME] read the clock separately, so a replacement just before midnight
            // can mix two days.
            endorsementtext = endorsementtext.Replace("[DATE]", System.DateTime.Now.ToString("yyyyMMdd"));
            endorsementtext = endorsementtext.Replace("[TIME]", System.DateTime.Now.ToString("HHmmss"));
            endorsementtext = endorsementtext.Replace("[SEQUENCE]", count.ToString());
            endorsementtext = ApplyUserSequence(endorsementtext);

            return endorsementtext;
        }

        /// <summary>
        /// Replaces one user-sequence wildcard. A [USERSEQUENCE:n] form takes priority and uses n
        /// digits when n parses. Otherwise [USERSEQUENCE] is filled with BuildUserSequence(0). Only
        /// the chosen wildcard text is replaced; with both forms present, the plain one stays as it
        /// is.
        /// </summary>
        private string ApplyUserSequence(string endorsementtext)
        {
            if (endorsementtext.Contains("[USERSEQUENCE"))
            {
                // Zero digits is the default handed to BuildUserSequence when no usable width is
                // given.
                int digits = 0;
                string usersequence = _operationStart.BuildUserSequence(digits);
                string wildcard = "[USERSEQUENCE]";

                // Only the first colon form is examined; later colon forms with other widths stay
                // in the text.
                int offset = endorsementtext.IndexOf("[USERSEQUENCE:");
                if (offset > -1)
                {
                    int endoffset = endorsementtext.IndexOf("]", offset);
                    wildcard = endorsementtext.Substring(offset, endoffset - offset + 1);
                    // The prefix [USERSEQUENCE: is 14 characters long; for [USERSEQUENCE:6]
                    // (length 16) this takes 1 character, giving 6.
                    string parameter = wildcard.Substring(14, wildcard.Length - 1 - 14);
                    // A width that does not parse keeps the default sequence but still replaces
                    // the whole colon wildcard.
                    if (Int32.TryParse(parameter, out digits))
                    {
                        usersequence = _operationStart.BuildUserSequence(digits);
                    }
                }

                endorsementtext = endorsementtext.Replace(wildcard, usersequence);
            }

            return endorsementtext;
        }

        /// <summary>
        /// Feeds the next item. It waits out the feed-rate throttle, steps the user sequence and
        /// builds the physical endorsement from the start details, filled with the IRN and count
        /// the item will get. Then it begins the device operation and returns the time the feed
        /// started, which callers store as the next throttle base.
        /// </summary>
        private DateTime BeginNewItemScan(StartType starttype, int feedrate)
        {
            _loggerWorker.Trace(TRACENAME + "BeginNewItemScan - " + starttype.ToString());

            // Pacing uses _lastOperationTime, which callers update from the returned timestamp;
            // the batch loop keeps its own copy for the same purpose.
            ThrottleFeedRate(_lastOperationTime, feedrate);

            // Each feed steps the user sequence; ScanBatch steps it back and forth around data
            // gathering so reported items keep their own number.
            _operationStart.NextUserSequence();
            // The device count goes up when this item is scanned, so the IRN is built for the
            // count the item will then have. GatherItemData later rebuilds the same IRN from that
            // count.
            Int32 nextscanitemcount = _scannerDevice.ItemScanCount + 1;
            string irn = GenerateIrn(nextscanitemcount);
            QUARORO.Sci.Xml.PhysicalEndorsementDetail physicalendorsement = new QUARORO.Sci.Xml.PhysicalEndorsementDetail();
            if (_operationStart.Details.PhysicalEndorsement == null)
            {
                physicalendorsement.Enabled = false;
            }
            else
            {
                physicalendorsement.Enabled = _operationStart.Details.PhysicalEndorsement.Enabled;
                // Blank endorsement text disables the endorsement in the start details for later
                // items. The copy's Enabled was already taken, but its Data stays null, so no text
                // is printed.
                if (String.IsNullOrWhiteSpace(_operationStart.Details.PhysicalEndorsement.Data))
                {
                    _operationStart.Details.PhysicalEndorsement.Enabled = false;
                }
                if (_operationStart.Details.PhysicalEndorsement.Enabled)
                {
                    physicalendorsement.Data = _operationStart.Details.PhysicalEndorsement.Data;
                    physicalendorsement.ReferenceEdge = _operationStart.Details.PhysicalEndorsement.ReferenceEdge;
                    physicalendorsement.Type = _operationStart.Details.PhysicalEndorsement.Type;
                    physicalendorsement.XOffset = _operationStart.Details.PhysicalEndorsement.XOffset;
                }
            }

            // Wildcards are applied to the copy, so the template with its [IRN] and other tokens
            // stays in the start details for the next item.
            ApplyPhysicalEndorsementWildCards(ref physicalendorsement, irn, nextscanitemcount);

            object[] scanobjects = CreateScanObjects(physicalendorsement);

            ScannerOperationBegin(starttype, scanobjects);


            // Taken after the begin call returns, so the time the device spends accepting the feed
            // does not count toward the next throttle delay.
            return DateTime.Now;
        }

        /// <summary>
        /// Builds the begin arguments: physical endorsement, resolution and color. When aux imaging
        /// is on, the higher resolution and the richer color are used, with Bilevel below Gray
        /// below Rgb. For example, Gray at 200 with aux Rgb at 300 gives 300 and Rgb.
        /// </summary>
        private object[] CreateScanObjects(QUARORO.Sci.Xml.PhysicalEndorsementDetail physicalendorsement)
        {
            string color = _operationStart.Details.Image.Color;
            int resolution = _operationStart.Details.Image.Resolution;

            if (_operationStart.Details.AuxImage.Enabled)
            {
                // Use the higher resolution and the richer color of the two image settings.
                if (resolution < _operationStart.Details.AuxImage.Resolution)
                {
                    resolution = _operationStart.Details.AuxImage.Resolution;
                }
                // Bilevel takes the aux color whatever it is; Gray is replaced only by Rgb, and
                // Rgb is never replaced.
                if (color.Equals("Bilevel"))
                {
                    color = _operationStart.Details.AuxImage.Color;
                }
                else if (color.Equals("Gray"))
                {
                    if (_operationStart.Details.AuxImage.Color.Equals("Rgb"))
                    {
                        color = _operationStart.Details.AuxImage.Color;
                    }
                }
            }

            return new object[] { physicalendorsement, resolution, color };
        }

        /// <summary>
        /// Polls the device in short wait slices until the operation completes. A non-timeout error
        /// is rethrown. A set stop event throws a Stopped warning. Once waitinterval ms have
        /// passed, the device is asked to end the operation, and the timeout is thrown if it does.
        /// With _ForEver the loop runs until success, error or stop.
        /// </summary>
        private void WaitForOperation(StartType starttype, int waitinterval, ref List<string> notifications)
        {
            _loggerWorker.Trace(TRACENAME + "WaitForOperation - " + waitinterval.ToString());
            int elapsed = 0;
            int timeoutcount = 0;
            long start_ticks = DateTime.Now.Ticks;

            while (true)
            {
                try
                {
                    // An interval of 0 polls in 100 ms slices, others in 500 ms; each slice times
                    // out with a [Timeout] warning from ScannerOperationWait.
                    int waitsspaninterval = (waitinterval == 0 ? 100 : 500);
                    int resolution = 0;
                    // Buffer ids and resolution are rebuilt every slice from the current start
                    // details.
                    byte bufferids = GetOperationBufferIds(ref resolution);

                    ScannerOperationWait(starttype, waitsspaninterval, resolution, bufferids);
                    // Tracing is switched back on, since the silent timeout period below may have
                    // turned it off.
                    _loggerWorker.TraceLevelLogging = true;
                    _loggerWorker.Trace(TRACENAME + "WaitForOperation " + starttype.ToString() + " succeeded. [elapsed time: " + elapsed.ToString() + " ms]");

                    break;
                }
                catch (QUARORO.Scanner.SciException e)
                {
                    // Only timeouts keep the loop going; every other scanner failure goes straight
                    // to the caller.
                    if (!e.Description.Contains("[Timeout]"))
                    {
                        _loggerWorker.TraceLevelLogging = true;
                        _loggerWorker.Trace(TRACENAME + "WaitForOperation " + starttype.ToString() + " SciException. [elapsed time: " + elapsed.ToString() + " ms]");
                        throw e;
                    }

                    // Elapsed time is measured from the first poll, not summed from slice sizes,
                    // so device delays count toward the limit.
                    elapsed = (int)((DateTime.Now.Ticks - start_ticks) / TimeSpan.TicksPerMillisecond);
                    // A stop signalled while waiting ends the wait with a Stopped warning, which
                    // RecordException treats like a timeout.
                    ThrowStopWarning(starttype, elapsed, ref notifications);

                    // For example, with waitinterval 2000 and 500 ms slices, about four slices
                    // pass before the end attempt. With waitinterval 0 the end is tried after
                    // every timeout.
                    if ((waitinterval != _ForEver) && (elapsed >= waitinterval))
                    {
                        _loggerWorker.TraceLevelLogging = true;
                        // Before giving up, the device is asked to end the operation; only when it
                        // reports ended is the timeout rethrown.
                        if (ScannerOperationEnd(starttype, null))
                        {
                            _loggerWorker.Trace(TRACENAME + "WaitForOperation " + starttype.ToString() + " SciException. [elapsed time: " + elapsed.ToString() + " ms]");
                            throw e;
                        }
                        else
                        {
                            // The device did not end, so the item is still moving; polling goes on
                            // and the end attempt is repeated after the next timeout.
                            timeoutcount = 0;
                        }
                    }

                    _loggerWorker.Trace(TRACENAME + "WaitForOperation - TIMEOUT [elapsed time: " + elapsed.ToString() + "] wait again...");
                    timeoutcount++;
                    // After four consecutive timeouts, tracing is muted until the next success or
                    // error, so a long wait does not flood the log.
                    if (timeoutcount > 3)
                    {
                        _loggerWorker.Trace(TRACENAME + "WaitForOperation - turning tracing off for the rest of the timeout period.");
                        _loggerWorker.TraceLevelLogging = false;
                    }
                }
            }
        }

        /// <summary>
        /// Polls until the feeder sensor reports a document. Each poll asks the device to wait and
        /// then reads the sensor; an empty sensor is turned into a [Timeout] warning, so it goes
        /// through the same stop and time-limit checks as a device timeout. Once waitinterval ms
        /// have passed the timeout is thrown, unless the interval is _ForEver.
        /// </summary>
        private void WaitForDocDetect(StartType starttype, int waitinterval, ref List<string> notifications)
        {
            _loggerWorker.Trace(TRACENAME + "WaitForDocDetect - " + waitinterval.ToString());
            int elapsed = 0;
            int timeoutcount = 0;
            long start_ticks = DateTime.Now.Ticks;

            while (true)
            {
                try
                {
                    // last two args not used for this op
                    ScannerOperationWait(starttype, _WaitDocDetect, 0, 0);
                    // The device wait alone does not prove a document arrived; the sensor reading
                    // decides success.
                    if (_scannerDevice.DetectedFeederSensor)
                    {
                        _loggerWorker.TraceLevelLogging = true;
                        _loggerWorker.Trace(TRACENAME + "WaitForDocDetect " + starttype.ToString() + " succeeded. [elapsed time: " + elapsed.ToString() + " ms]");
                        break;
                    }
                    else
                    {
                        // The 100 ms pause keeps sensor polling from spinning when the device wait
                        // returns at once.
                        System.Threading.Thread.Sleep(100);
                        // Built like ScannerOperationWait's timeout code, the base plus starttype
                        // * 0x10, so both timeout sources give the same number.
                        Int32 code = QUARORO.Scanner.SciExceptionNumber.ScannerWarningOperationTimeout + ((int)starttype * 0x10);
                        throw new QUARORO.Scanner.SciException(code, "Warning", "Scanner", "Wait for " + starttype.ToString() + " failed ([Timeout])", "Operation cancelled");
                    }
                }
                catch (QUARORO.Scanner.SciException e)
                {
                    if (!e.Description.Contains("[Timeout]"))
                    {
                        _loggerWorker.TraceLevelLogging = true;
                        _loggerWorker.Trace(TRACENAME + "WaitForDocDetect " + starttype.ToString() + " SciException. [elapsed time: " + elapsed.ToString() + " ms]");
                        throw e;
                    }

                    elapsed = (int)((DateTime.Now.Ticks - start_ticks) / TimeSpan.TicksPerMillisecond);
                    ThrowStopWarning(starttype, elapsed, ref notifications);

                    // Unlike WaitForOperation, there is no device end attempt here: reaching the
                    // limit throws the timeout at once.
                    if ((waitinterval != _ForEver) && (elapsed >= waitinterval))
                    {
                        _loggerWorker.TraceLevelLogging = true;
                        timeoutcount = 0;
                        throw e;
                    }

                    _loggerWorker.Trace(TRACENAME + "WaitForDocDetect - TIMEOUT [elapsed time: " + elapsed.ToString() + "] wait again...");

                    timeoutcount++;
                    if (timeoutcount > 3)
                    {
                        _loggerWorker.Trace(TRACENAME + "WaitForDocDetect - turning tracing off for the rest of the timeout period.");
                        _loggerWorker.TraceLevelLogging = false;
                    }
                }
            }
        }

        /// <summary>
        /// Polls the stop event without waiting. If it is set, adds Stopped and throws a warning
        /// whose description carries [Stopped] and the elapsed milliseconds. RecordException then
        /// runs AckError instead of setting Error.
        /// </summary>
        private void ThrowStopWarning(StartType starttype, int milliseconds, ref List<string> notifications)
        {
            if (_signalStop.WaitOne(0))
            {
                _loggerWorker.TraceLevelLogging = true;
                _loggerWorker.Trace(TRACENAME + "ThrowStopWarning - " + starttype.ToString() + " - Stopped");
                notifications.Add("Stopped");
                // Codes are per start type: the base plus starttype * 0x10, so a StartType with
                // value 3 adds 0x30.
                Int32 code = QUARORO.Scanner.SciExceptionNumber.ScannerWarningOperationStopped + ((int)starttype * 0x10);
                throw new QUARORO.Scanner.SciException(code, "Warning", "Scanner", starttype.ToString() + " interrupted after " + milliseconds + " ms ([Stopped])", "Operation cancelled");
            }
        }

        /// <summary>
        /// Checks the device's double-feed sensor only when detection is enabled in the start
        /// details. A detected double feed adds DoubleFeed and either throws an Error, when
        /// StopOnError is set, or logs and records a warning and lets the operation continue.
        /// </summary>
        private void IsDoubleFeed(StartType starttype, ref List<string> notifications, ref List<QUARORO.Sci.Xml.ExceptionData> exceptions)
        {
            bool doublefeedenabled = _operationStart.Details.DoubleFeedDetection.Enabled;
            bool doublefeedstoponerror = _operationStart.Details.DoubleFeedDetection.StopOnError;
            if (doublefeedenabled)
            {
                if (_scannerDevice.DetectedDoubleFeed)
                {
                    notifications.Add("DoubleFeed");
                    Int32 code = QUARORO.Scanner.SciExceptionNumber.ScannerErrorOperationDoubleFeed + ((int)starttype * 0x10);
                    if (doublefeedstoponerror)
                    {
                        throw new QUARORO.Scanner.SciException(code, "Error", "Scanner", starttype.ToString() + " failed ([DoubleFeed])", "Operation cancelled");
                    }
                    else
                    {
                        _loggerWorker.LogWarning("IsDoubleFeed", TRACENAME + "Warning - IsDoubleFeed - " + starttype.ToString() + " failed ([DoubleFeed])");
                        code = QUARORO.Scanner.SciExceptionNumber.ScannerWarningOperationDoubleFeed + ((int)starttype * 0x10);
                        exceptions.Add(QUARORO.Sci.Xml.SolveVik.CreateExceptionData(0x08A3, "Warning", "Scanner", starttype.ToString() + " failed ([DoubleFeed])", "Operation continuing"));
                    }
                }
            }
        }

        /// <summary>
        /// Adds DataLoss and a per-start-type warning when the device reports lost data; it never
        /// throws, so the operation continues.
        /// </summary>
        private void IsDataLoss(StartType starttype, ref List<string> notifications, ref List<QUARORO.Sci.Xml.ExceptionData> exceptions)
        {
            if (_scannerDevice.DetectedDataLoss)
            {
                _loggerWorker.LogWarning("IsDataLoss", TRACENAME + "Warning - IsDataLoss - " + starttype.ToString() + " failed ([DataLoss])");
                notifications.Add("DataLoss");
                Int32 code = QUARORO.Scanner.SciExceptionNumber.ScannerWarningOperationDataLoss + ((int)starttype * 0x10);
                exceptions.Add(QUARORO.Sci.Xml.SolveVik.CreateExceptionData(code, "Warning", "Scanner", starttype.ToString() + " failed ([DataLoss])", "Operation continuing"));
            }
        }

        /// <summary>
        /// Adds HopperEmpty and returns true when the device sensor reports an empty hopper;
        /// otherwise it changes nothing.
        /// </summary>
        private bool IsHopperEmpty(ref List<string> notifications)
        {
            if (_scannerDevice.DetectedHopperEmpty)
            {
                notifications.Add("HopperEmpty");
                _loggerWorker.Trace(TRACENAME + "HopperEmpty detected");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the MICR line or an empty string when the data or its line is null, so metadata
        /// never carries a null MICR line.
        /// </summary>
        private string GetMicrline(QUARORO.Sci.Xml.MicrData micrdata)
        {
            string micrline = string.Empty;
            if (micrdata != null)
            {
                if (micrdata.MicrLine != null)
                {
                    micrline = micrdata.MicrLine;
                }
            }
            return micrline;
        }

        /// <summary>
        /// Derives documents per minute from the first batch feed-rate license found, checked in
        /// the order 30, 60, 90. A decision scan gets a lower rate, 20, 40 or 60. Without any of
        /// these licenses the rate is 0, which turns off pacing and refuses batch scans. For
        /// example, BatchFeedRate60 gives 60, or 40 for a decision item.
        /// </summary>
        private Int32 GetFeedRate(string starttype)
        {
            Int32 feedrate = 0;

            if (this._scannerDetail.MetaLicenses.Contains("BatchFeedRate30"))
            {
                feedrate = (starttype.Equals("ScanDecisionItem") ? 20 : 30);
            }
            else if (this._scannerDetail.MetaLicenses.Contains("BatchFeedRate60"))
            {
                feedrate = (starttype.Equals("ScanDecisionItem") ? 40 : 60);
            }
            else if (this._scannerDetail.MetaLicenses.Contains("BatchFeedRate90"))
            {
                feedrate = (starttype.Equals("ScanDecisionItem") ? 60 : 90);
            }

            return feedrate;
        }

        /// <summary>
        /// Sleeps the worker so that feeds come no faster than dpm per minute, measured from
        /// itemstarttime. With dpm 0 there is no pacing, except a fixed 5000 ms delay for the
        /// scanner type checked below when its feeder sensor is covered.
        /// </summary>
        private void ThrottleFeedRate(DateTime itemstarttime, int dpm)
        {
            int elapsed = (int)((DateTime.Now.Ticks - itemstarttime.Ticks) / TimeSpan.TicksPerMillisecond);
            int delay = 0;
            // Rate 0 means no license-based pacing; only the special scanner-type rule below can
            // still delay.
            if (dpm == 0)
            {
                if (this._scannerDetail.MetaScannerType.Contains("EC9"))
                {
                    if (this._scannerDevice.DetectedFeederSensor)
                    {
                        delay = 5000;
                    }
                }
            }
            else
            {
                // Spacing is 60000/(dpm+1) ms in integer division, minus time already passed. For
                // example, dpm 60 gives 983 ms, so with 300 ms elapsed the sleep is 683 ms; a
                // negative delay means no sleep.
                delay = (60000 / (dpm + 1)) - elapsed;
            }

            if (delay > 0)
            {
                System.Threading.Thread.Sleep(delay);
            }
            else
            {
                delay = 0;
            }

            _loggerWorker.Trace(TRACENAME + "ThrottleFeedRate - dpm " + dpm.ToString() + " - duration " + elapsed.ToString() + " - Delay " + delay.ToString());
        }

        /// <summary>
        /// Records an exception with acknowledgement, so timeouts and stops trigger a silent
        /// AckError recovery.
        /// </summary>
        private void RecordException(QUARORO.Scanner.SciException e, ref List<QUARORO.Sci.Xml.ExceptionData> exceptions)
        {
            RecordException(e, ref exceptions, true);
        }

        /// <summary>
        /// Adds the exception to the list unless its Code is Omit. Timeouts and stops keep the
        /// state as AckError leaves it, or unchanged when ack is false. Any other exception sets
        /// Error. The resulting state is traced in every case.
        /// </summary>
        private void RecordException(QUARORO.Scanner.SciException e, ref List<QUARORO.Sci.Xml.ExceptionData> exceptions, bool ack)
        {
            try
            {
                if (e != null)
                {
                    // Omit still affects the state below; it only keeps the entry out of the
                    // response.
                    if (!e.Code.Equals("Omit"))
                    {
                        exceptions.Add(QUARORO.Sci.Xml.SolveVik.CreateExceptionData(e.Number, e.Level, e.Code, e.Description, e.Action));
                    }
                    // Timeouts and stops are expected interruptions: recovering brings the device
                    // back without marking the worker faulty.
                    if (e.Description.Contains("[Timeout]") || e.Description.Contains("[Stopped]"))
                    {
                        if (ack)
                        {
                            AckError(exceptions, false);
                        }
                    }
                    else
                    {
                        // Every other failure leaves the worker in Error, which makes later
                        // decision, abort, ack and print-wait calls return Failed.
                        State = "Error";
                    }
                }
            }
            finally
            {
                _loggerWorker.Trace(TRACENAME + "RecordException State - " + State);
            }
        }

        /// <summary>
        /// Converts a device begin failure into an Error with a per-start-type code, keeping the
        /// device message and action.
        /// </summary>
        private void ScannerOperationBegin(StartType starttype, object[] details)
        {
            try
            {
                _scannerDevice.OperationBegin(starttype, details);
            }
            catch (QUARORO.Scanner.ScannerException e)
            {
                // Same code scheme as the other wrappers: the operation base plus starttype *
                // 0x10.
                Int32 code = QUARORO.Scanner.SciExceptionNumber.ScannerErrorOperationBegin + ((int)starttype * 0x10);
                throw new QUARORO.Scanner.SciException(code, "Error", "Scanner", "Begin " + starttype.ToString() + " failed (" + e.Message + ")", e.Action);
            }
        }

        /// <summary>
        /// Packs wait interval, resolution and buffer ids for the device and translates failures. A
        /// message that is exactly [Timeout] becomes a warning whose description contains
        /// [Timeout], which the wait loops and RecordException look for. Any other message becomes
        /// an Error.
        /// </summary>
        private void ScannerOperationWait(StartType starttype, int waitinterval, int resolution, byte bufferids)
        {
            try
            {
                object[] wait = new object[3];
                wait[0] = waitinterval;
                wait[1] = resolution;
                wait[2] = bufferids;

                _scannerDevice.OperationWait(starttype, wait);
            }
            catch (QUARORO.Scanner.ScannerException e)
            {
                // Only an exact [Timeout] message counts as a timeout; a message that merely
                // contains it is treated as an error.
                if (e.Message.Equals("[Timeout]"))
                {
                    Int32 code = QUARORO.Scanner.SciExceptionNumber.ScannerWarningOperationTimeout + ((int)starttype * 0x10);
                    throw new QUARORO.Scanner.SciException(code, "Warning", "Scanner", "Wait for " + starttype.ToString() + " failed (" + e.Message + ")", e.Action);
                }
                else
                {
                    Int32 code = QUARORO.Scanner.SciExceptionNumber.ScannerErrorOperationWait + ((int)starttype * 0x10);
                    throw new QUARORO.Scanner.SciException(code, "Error", "Scanner", "Wait for " + starttype.ToString() + " failed (" + e.Message + ")", e.Action);
                }
            }
        }

        /// <summary>
        /// Converts a device complete failure into an Error with a per-start-type code.
        /// </summary>
        private void ScannerOperationComplete(StartType starttype, object[] details)
        {
            try
            {
                _scannerDevice.OperationComplete(starttype, details);
            }
            catch (QUARORO.Scanner.ScannerException e)
            {
                Int32 code = QUARORO.Scanner.SciExceptionNumber.ScannerErrorOperationComplete + ((int)starttype * 0x10);
                throw new QUARORO.Scanner.SciException(code, "Error", "Scanner", "Complete " + starttype.ToString() + " failed (" + e.Message + ")", e.Action);
            }
        }

        /// <summary>
        /// Returns the device's answer to the end request, which WaitForOperation uses to decide
        /// whether to stop waiting; device failures become Errors.
        /// </summary>
        private bool ScannerOperationEnd(StartType starttype, object[] details)
        {
            try
            {
                return _scannerDevice.OperationEnd(starttype, details);
            }
            catch (QUARORO.Scanner.ScannerException e)
            {
                Int32 code = QUARORO.Scanner.SciExceptionNumber.ScannerErrorOperationEnd + ((int)starttype * 0x10);
                throw new QUARORO.Scanner.SciException(code, "Error", "Scanner", "End " + starttype.ToString() + " failed (" + e.Message + ")", e.Action);
            }
        }

        /// <summary>
        /// Converts a device recover failure into an Error, which AckError and AbortOperation turn
        /// into the Error state.
        /// </summary>
        private void ScannerOperationRecover(StartType starttype)
        {
            try
            {
                _scannerDevice.OperationRecover(starttype);
            }
            catch (QUARORO.Scanner.ScannerException e)
            {
                Int32 code = QUARORO.Scanner.SciExceptionNumber.ScannerErrorOperationRecover + ((int)starttype * 0x10);
                throw new QUARORO.Scanner.SciException(code, "Error", "Scanner", "Recover " + starttype.ToString() + " failed (" + e.Message + ")", e.Action);
            }
        }

        /// <summary>
        /// Fetches one kind of data from the device and converts failures into Data errors with a
        /// code of DataError + devicedatatype * 0x10; a successful call returns the device object
        /// uncast.
        /// </summary>
        private object ScannerGetData(QUARORO.Scanner.DeviceDataType devicedatatype, object devicedatadetail, object[] details)
        {
            try
            {
                return _scannerDevice.GetData(devicedatatype, devicedatadetail, details);
            }
            catch (QUARORO.Scanner.ScannerException e)
            {
                Int32 code = QUARORO.Scanner.SciExceptionNumber.DataError + ((int)devicedatatype * 0x10);
                throw new QUARORO.Scanner.SciException(code, "Error", "Data", devicedatatype.ToString() + " data failed (" + e.Message + ")", e.Action);
            }
        }

        /// <summary>
        /// Fetches clean-cycle data for the given cycle type. A failure adds an entry with the
        /// action No data returned, and the method returns null.
        /// </summary>
        private QUARORO.Sci.Xml.CleanCycleData GatherCleanCycleData(CleanCycleType cleancycletype, ref List<QUARORO.Sci.Xml.ExceptionData> exceptions, ref List<string> notifications)
        {
            _loggerWorker.Trace(TRACENAME + "GatherCleanCycleData - " + cleancycletype.ToString());
            QUARORO.Scanner.DeviceDataType devicedatatype = QUARORO.Scanner.DeviceDataType.CleanCycle;
            try
            {
                return (QUARORO.Sci.Xml.CleanCycleData)ScannerGetData(devicedatatype, cleancycletype.ToString(), null);
            }
            catch (QUARORO.Scanner.SciException e)
            {
                _loggerWorker.LogError("GatherCleanCycleData SciException", TRACENAME + "GatherCleanCycleData - [Message: " + e.Message + "] [Action: No data returned]");
                exceptions.Add(QUARORO.Sci.Xml.SolveVik.CreateExceptionData(e.Number, e.Level, e.Code, e.Description, "No data returned"));
            }
            return null;
        }

        /// <summary>
        /// Fills a response with item, scanner, MICR, K2iq, OCR and image data for the item just
        /// scanned. Images are gathered per enabled surface with metadata built from the IRN, start
        /// image merchant and owner code, the MICR line and an empty amount. Gathering steps set to
        /// stop on error throw out of here.
        /// </summary>
        private void GatherItemScanData(ref QUARORO.Sci.Xml.ResponseData responsedata, ref List<QUARORO.Sci.Xml.ExceptionData> exceptions, ref List<string> notifications)
        {
            responsedata.Item = GatherItemData(ref exceptions);
            responsedata.Scanner = GatherScannerData(ref exceptions);
            // MICR is read before the images so its line can go into the image metadata.
            responsedata.Micr = GatherMicrData(responsedata.Item.Irn, ref exceptions, ref notifications);
            responsedata.K2iq = GatherK2iqData(ref exceptions, ref notifications);

            QUARORO.Sci.Xml.MetaDataDetail metadatadetail = new QUARORO.Sci.Xml.MetaDataDetail();

            metadatadetail.Irn = responsedata.Item.Irn;
            // Merchant and owner code come from the start details; only DecisionItemAccept
            // replaces them with complete-command values.
            metadatadetail.Merchant = _operationStart.Details.Image.Merchant;
            metadatadetail.Ownercode = _operationStart.Details.Image.Ownercode;
            metadatadetail.Micrline = GetMicrline(responsedata.Micr);
            metadatadetail.Amount = string.Empty;

            // OCR is gathered only along with the front image, since the buffer request sets the
            // OCR bit only with front imaging.
            if (_operationStart.IsGatherImageFront)
            {
                responsedata.Ocr = GatherOcrData(ref exceptions, ref notifications);

                // The metadata object is shared by all surfaces, so each call first replaces its
                // endorsement with one built for that surface.
                metadatadetail.VirtualEndorsement = (NewVirtualEndorsement(_operationStart.Details.VirtualEndorsement, _operationStart.Details.Image.Surfaces, "Front", metadatadetail.Irn));

                responsedata.ImageFront = GatherImageData(_operationStart.Details.Image, "Front", metadatadetail, ref exceptions, ref notifications);
            }
            if (_operationStart.IsGatherImageBack)
            {
                metadatadetail.VirtualEndorsement = NewVirtualEndorsement(_operationStart.Details.VirtualEndorsement, _operationStart.Details.Image.Surfaces, "Back", metadatadetail.Irn);
                responsedata.ImageBack = GatherImageData(_operationStart.Details.Image, "Back", metadatadetail, ref exceptions, ref notifications);
            }
            if (_operationStart.IsGatherAuxImageFront)
            {
                metadatadetail.VirtualEndorsement = NewVirtualEndorsement(_operationStart.Details.VirtualEndorsement, _operationStart.Details.AuxImage.Surfaces, "Front", metadatadetail.Irn);
                responsedata.AuxImageFront = GatherImageData(_operationStart.Details.AuxImage, "AuxFront", metadatadetail, ref exceptions, ref notifications);
            }
            if (_operationStart.IsGatherAuxImageBack)
            {
                metadatadetail.VirtualEndorsement = NewVirtualEndorsement(_operationStart.Details.VirtualEndorsement, _operationStart.Details.AuxImage.Surfaces, "Back", metadatadetail.Irn);
                responsedata.AuxImageBack = GatherImageData(_operationStart.Details.AuxImage, "AuxBack", metadatadetail, ref exceptions, ref notifications);
            }
        }

        /// <summary>
        /// Builds the item record from the device's current scan count and the matching IRN, and
        /// adds the user sequence when the directives enable it. A serial number containing '?'
        /// adds an Error entry but still returns the item.
        /// </summary>
        private QUARORO.Sci.Xml.ItemData GatherItemData(ref List<QUARORO.Sci.Xml.ExceptionData> exceptions)
        {
            _loggerWorker.Trace(TRACENAME + "GatherItemData");

            QUARORO.Sci.Xml.ItemData itemdata = new QUARORO.Sci.Xml.ItemData();
            itemdata.Count = _scannerDevice.ItemScanCount;
            // Uses the same count BeginNewItemScan predicted, so the IRN matches the one printed
            // by the physical endorsement.
            itemdata.Irn = GenerateIrn(_scannerDevice.ItemScanCount);

            bool enablesequence = false;
            if (_operationStart.Details.Directives != null)
            {
                if (_operationStart.Details.Directives.UserSequence != null)
                {
                    enablesequence = _operationStart.Details.Directives.UserSequence.Enabled;
                }
            }

            if (enablesequence)
            {
                itemdata.UserSequence = _operationStart.UserSequenceNumber;
            }
            else
            {
                // -1 marks that no user sequence applies to this item.
                itemdata.UserSequence = -1;
            }

            // A '?' in the cached serial number makes the IRN unusable; it is reported as an Error
            // entry, which RecordException never sees, so the state is not changed.
            if (_scannerDetail.MetaSerialNumber.Contains("?"))
            {
                _loggerWorker.LogWarning(TRACENAME + "GatherItemData SciException [Code: Scanner] [Description: Serial Number is not valid [" + _scannerDetail.MetaSerialNumber + " - TrackFault] [Action: Try restarting the NorriTra/Recycle scanner power]");
                exceptions.Add(QUARORO.Sci.Xml.SolveVik.CreateExceptionData(QUARORO.Scanner.SciExceptionNumber.DataErrorExceptionInvalidScannerSerialNumber, "Error", "Data", "Exception (Scanner Serial Number is not valid [" + _scannerDetail.MetaSerialNumber + "])", "Reset scanner and try again"));
            }

            return itemdata;
        }

        /// <summary>
        /// Fetches device status data; a failure adds an entry with the action No data returned and
        /// returns null.
        /// </summary>
        private QUARORO.Sci.Xml.ScannerData GatherScannerData(ref List<QUARORO.Sci.Xml.ExceptionData> exceptions)
        {
            _loggerWorker.Trace(TRACENAME + "GatherScannerData");
            QUARORO.Sci.Xml.ScannerData scannerdata = null;
            QUARORO.Scanner.DeviceDataType devicedatatype = QUARORO.Scanner.DeviceDataType.Scanner;
            try
            {
                scannerdata = (QUARORO.Sci.Xml.ScannerData)ScannerGetData(devicedatatype, null, null);
            }
            catch (QUARORO.Scanner.SciException e)
            {
                _loggerWorker.LogError("GatherScannerData SciException", TRACENAME + "GatherScannerData - [Message: " + e.Message + "] [Action: No data returned]");
                exceptions.Add(QUARORO.Sci.Xml.SolveVik.CreateExceptionData(e.Number, e.Level, e.Code, e.Description, "No data returned"));
            }
            return scannerdata;
        }

        /// <summary>
        /// Returns null without asking the device when MICR is not gathered for this operation.
        /// Otherwise it reads MICR data and checks it for a null result, an empty line or rejected
        /// characters. Each of these adds a notification and an error. With StopOnError the error
        /// is rethrown; without it, it becomes a warning and the data, possibly null, is returned.
        /// </summary>
        private QUARORO.Sci.Xml.MicrData GatherMicrData(string irn, ref List<QUARORO.Sci.Xml.ExceptionData> exceptions, ref List<string> notifications)
        {
            if (!_operationStart.IsGatherMicr)
            {
                return null;
            }

            _loggerWorker.Trace(TRACENAME + "GatherMicrData");

            QUARORO.Sci.Xml.MicrData micrdata = null;
            QUARORO.Scanner.DeviceDataType devicedatatype = QUARORO.Scanner.DeviceDataType.Micr;

            try
            {
                // An empty ImageDataPath gives an empty filename, and the request is still sent
                // with it.
                string imagedatafilename = CreateImageFilename(_operationStart.Details.ImageDataPath, irn + "_Reference.bin");
                Object[] details = new object[1];
                details[0] = imagedatafilename;

                micrdata = (QUARORO.Sci.Xml.MicrData)ScannerGetData(devicedatatype, _operationStart.Details.Micr, details);
                // The three checks are ordered: a null result, then an empty line, then a line
                // containing '?'. Only the first failing check is reported.
                if (micrdata == null)
                {
                    notifications.Add("MicrMissing");
                    throw new QUARORO.Scanner.SciException(QUARORO.Scanner.SciExceptionNumber.DataErrorMicrFailed, "Error", "Data", devicedatatype.ToString() + " data failed ([MicrMissing]) ", "Operation cancelled");
                }
                if (micrdata.MicrLine.Length == 0)
                {
                    notifications.Add("MicrMissing");
                    throw new QUARORO.Scanner.SciException(QUARORO.Scanner.SciExceptionNumber.DataErrorMicrMissing, "Error", "Data", devicedatatype.ToString() + " data failed ([MicrMissing]) ", "Operation cancelled");
                }
                if (micrdata.MicrLine.Contains("?"))
                {
                    notifications.Add("MicrRejects");
                    throw new QUARORO.Scanner.SciException(QUARORO.Scanner.SciExceptionNumber.DataErrorMicrRejects, "Error", "Data", devicedatatype.ToString() + " data failed ([MicrRejects]) ", "Operation cancelled");
                }
            }
            catch (QUARORO.Scanner.SciException e)
            {
                if (_operationStart.Details.Micr.StopOnError)
                {
                    _loggerWorker.LogError("GatherMicrData SciException", TRACENAME + "GatherMicrData - [Message: " + e.Number.ToString("X4") + e.Description + "] [Action: " + e.Action + "]");
                    throw e;
                }
                else
                {
                    // The error's low byte is kept on the warning base, so the warning matches its
                    // error; for example, number 0x3021 keeps 0x21.
                    int code = QUARORO.Scanner.SciExceptionNumber.DataWarning + (e.Number & 0xFF);
                    exceptions.Add(QUARORO.Sci.Xml.SolveVik.CreateExceptionData(code, "Warning", e.Code, e.Description, e.Action));
                    _loggerWorker.LogWarning("GatherMicrData SciException", TRACENAME + "GatherMicrData - [Message: " + e.Message + "] [Action: " + e.Action + "]");
                }
            }
            return micrdata;
        }
        /// <summary>
        /// Fetches one surface's image with the given metadata and file path. A missing image
        /// throws ImageMissing, except that an empty result with a virtual endorsement is retried
        /// once without it, with VirtualEndorsementMissing. Quality flags in a good image become
        /// notifications. With the image detail's StopOnError an error is rethrown; otherwise it
        /// becomes an entry and the image, possibly null, is returned.
        /// </summary>
        private QUARORO.Sci.Xml.ImageData GatherImageData(QUARORO.Sci.Xml.ImageDetail imagedetail, string surface, QUARORO.Sci.Xml.MetaDataDetail metadatadetail, ref List<QUARORO.Sci.Xml.ExceptionData> exceptions, ref List<string> notifications)
        {
            _loggerWorker.Trace(TRACENAME + "GatherImageData(surface:" + surface + ")");

            QUARORO.Sci.Xml.ImageData imagedata = null;
            QUARORO.Scanner.DeviceDataType devicedatatype = QUARORO.Scanner.DeviceDataType.Image;

            try
            {
                // One file per IRN and surface, for example the IRN followed by _Front.bin in the
                // image data folder.
                string imagedatafilename = CreateImageFilename(_operationStart.Details.ImageDataPath, metadatadetail.Irn + "_" + surface + ".bin");

                Object[] details = new object[3];
                details[0] = surface;
                details[1] = metadatadetail;
                details[2] = imagedatafilename;


                imagedata = (QUARORO.Sci.Xml.ImageData)ScannerGetData(devicedatatype, imagedetail, details);

                string s = devicedatatype.ToString() + " data failed (\'" + surface + "\' [ImageMissing])";

                if (imagedata == null)
                {
                    notifications.Add("ImageMissing");
                    throw new QUARORO.Scanner.SciException(QUARORO.Scanner.SciExceptionNumber.DataErrorImageMissing, "Error", "Data", s, "Operation cancelled");
                }

                // An image counts as missing when it has neither inline base64 data nor a
                // filename.
                if ((imagedata.Base64Data.Length == 0) && (imagedata.Filename.Length == 0))
                {
                    // The retry turns off the endorsement in the shared metadata object, so
                    // surfaces gathered later for this item also start without it unless the
                    // caller replaces it.
                    if (metadatadetail.VirtualEndorsement.Enabled)
                    {
                        _loggerWorker.Trace(TRACENAME + "GatherImageData VirtualEndorseFailed");
                        notifications.Add("VirtualEndorsementMissing");
                        ((QUARORO.Sci.Xml.MetaDataDetail)details[1]).VirtualEndorsement.Enabled = false;
                        imagedata = (QUARORO.Sci.Xml.ImageData)ScannerGetData(QUARORO.Scanner.DeviceDataType.Image, imagedetail, details);
                        if (imagedata == null)
                        {
                            notifications.Add("ImageMissing");
                            throw new QUARORO.Scanner.SciException(QUARORO.Scanner.SciExceptionNumber.DataErrorImageMissing, "Error", "Data", s, "Operation cancelled");
                        }

                        if ((imagedata.Base64Data.Length == 0) && (imagedata.Filename.Length == 0))
                        {
                            notifications.Add("ImageMissing");
                            throw new QUARORO.Scanner.SciException(QUARORO.Scanner.SciExceptionNumber.DataErrorImageMissing, "Error", "Data", s, "Operation cancelled");
                        }
                    }
                    else
                    {
                        notifications.Add("ImageMissing");
                        throw new QUARORO.Scanner.SciException(QUARORO.Scanner.SciExceptionNumber.DataErrorImageMissing, "Error", "Data", s, "Operation cancelled");
                    }
                }
                else
                {
                    // Each image quality and JPEG size condition found in the result adds its own
                    // notification; none of them makes the image fail.
                    if (imagedata.BilevelIqa.Length != 0)
                    {
                        if (imagedata.BilevelIqa.Contains("TooDark"))
                        {
                            _loggerWorker.Trace(TRACENAME + "GatherImageData ImageTooDark");
                            notifications.Add(QUARORO.Scanner.ImageResultType.ImageTooDark.ToString());
                        }
                        if (imagedata.BilevelIqa.Contains("TooLight"))
                        {
                            _loggerWorker.Trace(TRACENAME + "GatherImageData ImageTooLight");
                            notifications.Add(QUARORO.Scanner.ImageResultType.ImageTooLight.ToString());
                        }
                    }
                    if (imagedata.JpegConstraint.Length != 0)
                    {
                        if (imagedata.JpegConstraint.Contains("TooBig"))
                        {
                            _loggerWorker.Trace(TRACENAME + "GatherImageData JpegTooBig");
                            notifications.Add(QUARORO.Scanner.ImageResultType.JpegTooBig.ToString());
                        }
                        if (imagedata.JpegConstraint.Contains("TooSmall"))
                        {
                            _loggerWorker.Trace(TRACENAME + "GatherImageData JpegTooSmall");
                            notifications.Add(QUARORO.Scanner.ImageResultType.JpegTooSmall.ToString());
                        }
                    }
                }
            }
            catch (QUARORO.Scanner.SciException e)
            {
                // The image detail's StopOnError decides whether a missing image ends the whole
                // operation or only adds an entry.
                if (imagedetail.StopOnError)
                {
                    _loggerWorker.LogError("GetOcrZoneData SciException", TRACENAME + "GatherImageData - [Message: " + e.Message + "] [Action: " + e.Action + "]");
                    throw e;
                }
                else
                {
                    exceptions.Add(QUARORO.Sci.Xml.SolveVik.CreateExceptionData(e.Number, e.Level, e.Code, e.Description, "No data returned"));
                    _loggerWorker.LogError("GetOcrZoneData SciException", TRACENAME + "GatherImageData - [Message: " + e.Message + "] [Action: No data returned]");
                }
            }
            return imagedata;
        }

        /// <summary>
        /// Returns null when OCR is absent or disabled. Otherwise it gathers all ten zones, 0 to 9,
        /// with one StopOnError setting, so a failing zone either throws out or leaves that zone
        /// null.
        /// </summary>
        private QUARORO.Sci.Xml.OcrData GatherOcrData(ref List<QUARORO.Sci.Xml.ExceptionData> exceptions, ref List<string> notifications)
        {
            if (_operationStart.Details.Image.Ocr == null)
            {
                _loggerWorker.Trace(TRACENAME + "GatherOcrData ocrdetail - null");
                return null;
            }

            if (!_operationStart.Details.Image.Ocr.Enabled)
            {
                _loggerWorker.Trace(TRACENAME + "GatherOcrData ocrdetail - not enabled");
                return null;
            }

            _loggerWorker.Trace(TRACENAME + "GatherOcrData()");

            bool stoponerror = _operationStart.Details.Image.Ocr.StopOnError;
            QUARORO.Sci.Xml.OcrData ocrdata = new QUARORO.Sci.Xml.OcrData();
            ocrdata.OcrZone0 = GatherOcrZoneData(_operationStart.Details.Image.Ocr.Zone0, 0, stoponerror, ref exceptions, ref notifications);
            ocrdata.OcrZone1 = GatherOcrZoneData(_operationStart.Details.Image.Ocr.Zone1, 1, stoponerror, ref exceptions, ref notifications);
            ocrdata.OcrZone2 = GatherOcrZoneData(_operationStart.Details.Image.Ocr.Zone2, 2, stoponerror, ref exceptions, ref notifications);
            ocrdata.OcrZone3 = GatherOcrZoneData(_operationStart.Details.Image.Ocr.Zone3, 3, stoponerror, ref exceptions, ref notifications);
            ocrdata.OcrZone4 = GatherOcrZoneData(_operationStart.Details.Image.Ocr.Zone4, 4, stoponerror, ref exceptions, ref notifications);
            ocrdata.OcrZone5 = GatherOcrZoneData(_operationStart.Details.Image.Ocr.Zone5, 5, stoponerror, ref exceptions, ref notifications);
            ocrdata.OcrZone6 = GatherOcrZoneData(_operationStart.Details.Image.Ocr.Zone6, 6, stoponerror, ref exceptions, ref notifications);
            ocrdata.OcrZone7 = GatherOcrZoneData(_operationStart.Details.Image.Ocr.Zone7, 7, stoponerror, ref exceptions, ref notifications);
            ocrdata.OcrZone8 = GatherOcrZoneData(_operationStart.Details.Image.Ocr.Zone8, 8, stoponerror, ref exceptions, ref notifications);
            ocrdata.OcrZone9 = GatherOcrZoneData(_operationStart.Details.Image.Ocr.Zone9, 9, stoponerror, ref exceptions, ref notifications);

            return ocrdata;
        }

        /// <summary>
        /// Skips disabled zones with null. An enabled zone needs a license whose name contains the
        /// zone's font. It is then read and checked for a null result, a blank line or a '?' in the
        /// line. A failure rethrows when stoponerror is set, and otherwise becomes a warning with
        /// the error's low byte.
        /// </summary>
        private QUARORO.Sci.Xml.OcrZoneData GatherOcrZoneData(QUARORO.Sci.Xml.ZoneDetail zonedetail, int index, bool stoponerror, ref List<QUARORO.Sci.Xml.ExceptionData> exceptions, ref List<string> notifications)
        {
            _loggerWorker.Trace(TRACENAME + "GetOcrZoneData(Id: " + zonedetail.Id + ")");

            QUARORO.Sci.Xml.OcrZoneData ocrzonedata = null;

            if (!zonedetail.Enabled)
            {
                return ocrzonedata;
            }
            try
            {
                // A zone whose font is not in the license list is refused without asking the
                // device.
                if (!_scannerDetail.MetaLicenses.Contains(zonedetail.Font))
                {
                    notifications.Add("OcrNotLicensed");
                    throw new QUARORO.Scanner.SciException(0x3033, "Error", "Data", "Ocr data failed (" + zonedetail.Id + " - " + zonedetail.Font + " not licensed)", "Operation cancelled");
                }

                object[] details = new object[1];
                details[0] = index;

                ocrzonedata = (QUARORO.Sci.Xml.OcrZoneData)ScannerGetData(QUARORO.Scanner.DeviceDataType.Ocr, zonedetail, details);
                if (ocrzonedata == null)
                {
                    notifications.Add("OcrMissing");
                    throw new QUARORO.Scanner.SciException(QUARORO.Scanner.SciExceptionNumber.DataErrorOcrFailed, "Error", "Data", "Ocr data failed (" + zonedetail.Id + " - " + zonedetail.Font + " [OcrMissing])", "Operation cancelled");
                }

                if (string.IsNullOrWhiteSpace(ocrzonedata.OcrLine))
                {
                    notifications.Add("OcrMissing");
                    throw new QUARORO.Scanner.SciException(QUARORO.Scanner.SciExceptionNumber.DataErrorOcrMissing, "Error", "Data", "Ocr data failed (" + zonedetail.Id + " - " + zonedetail.Font + " [OcrMissing])", "Operation cancelled");
                }

                if (ocrzonedata.OcrLine.Contains("?"))
                {
                    notifications.Add("OcrRejects");
                    throw new QUARORO.Scanner.SciException(QUARORO.Scanner.SciExceptionNumber.DataErrorOcrRejects, "Error", "Data", "Ocr data failed (" + zonedetail.Id + " - " + zonedetail.Font + " [OcrRejects])", "Operation cancelled");
                }
            }
            catch (QUARORO.Scanner.SciException e)
            {
                if (stoponerror)
                {
                    _loggerWorker.LogError("GatherOcrZoneData SciException", TRACENAME + "GatherOcrZoneData - [Message: " + e.Message + "] [Action: " + e.Action + "]");
                    throw e;
                }
                else
                {
                    int code = QUARORO.Scanner.SciExceptionNumber.DataWarning + (e.Number & 0xFF);

                    exceptions.Add(QUARORO.Sci.Xml.SolveVik.CreateExceptionData(code, "Warning", e.Code, e.Description, e.Action));
                    _loggerWorker.LogError("GatherOcrZoneData SciException", TRACENAME + "GatherOcrZoneData - [Message: " + e.Message + "] [Action: " + e.Action + "]");
                }
            }

            return ocrzonedata;
        }

        /// <summary>
        /// Reads card tracks for the given MSR detail, or returns null for a null detail. All three
        /// tracks being null adds MsrMissing and a warning. Errors are never rethrown; they become
        /// entries with the action No data returned.
        /// </summary>
        private QUARORO.Sci.Xml.MsrData GatherMsrData(QUARORO.Sci.Xml.MsrDetail msrdetail, ref List<QUARORO.Sci.Xml.ExceptionData> exceptions, ref List<string> notifications)
        {
            if (msrdetail == null)
            {
                _loggerWorker.Trace(TRACENAME + "GatherMsrData msrdetail - null");
                return null;
            }

            _loggerWorker.Trace(TRACENAME + "GatherMsrData");

            QUARORO.Scanner.DeviceDataType devicedatatype = QUARORO.Scanner.DeviceDataType.Msr;
            QUARORO.Sci.Xml.MsrData msrdata = null;
            try
            {
                msrdata = (QUARORO.Sci.Xml.MsrData)ScannerGetData(devicedatatype, msrdetail, null);
                // A single track with data is enough; only all three being null counts as missing.
                if ((msrdata.Track1.Data == null) && (msrdata.Track2.Data == null) && (msrdata.Track3.Data == null))
                {
                    notifications.Add("MsrMissing");
                    throw new QUARORO.Scanner.SciException(QUARORO.Scanner.SciExceptionNumber.DataWarningMsrMissing, "Warning", "Data", "SwipeMsrCard failed (All tracks are null)", "No data returned");
                }
            }
            catch (QUARORO.Scanner.SciException e)
            {
                _loggerWorker.LogError("GatherMsrData ScannerException", TRACENAME + "GatherMsrData - [Message: " + e.Message + "] [Action: No data returned]");
                exceptions.Add(QUARORO.Sci.Xml.SolveVik.CreateExceptionData(e.Number, e.Level, e.Code, e.Description, "No data returned"));
            }
            return msrdata;
        }

        /// <summary>
        /// Returns null when K2iq is not gathered. Otherwise it reads the data and treats a null
        /// result, a null fraud list or any fraud entry with neither enum nor raw results as
        /// missing. A [SpecTemp] error is always rethrown as a warning. Other errors are rethrown
        /// only with StopOnError, and otherwise added as entries.
        /// </summary>
        private QUARORO.Sci.Xml.K2iqData GatherK2iqData(ref List<QUARORO.Sci.Xml.ExceptionData> exceptions, ref List<string> notifications)
        {
            if (!_operationStart.IsGatherK2iq)
            {
                return null;
            }

            _loggerWorker.Trace(TRACENAME + "GatherK2iqData");

            QUARORO.Sci.Xml.K2iqData k2iqdata = null;
            QUARORO.Scanner.DeviceDataType devicedatatype = QUARORO.Scanner.DeviceDataType.K2iq;
            try
            {
                k2iqdata = (QUARORO.Sci.Xml.K2iqData)ScannerGetData(devicedatatype, _operationStart.Details.K2iq, null);
                if (k2iqdata == null)
                {
                    notifications.Add("K2iqMissing");
                    throw new QUARORO.Scanner.SciException(QUARORO.Scanner.SciExceptionNumber.DataErrorK2iqMissing, "Error", "Data", "K2iq data failed ([K2iqMissing])", "Operation cancelled");
                }
                if (k2iqdata.Fraud == null)
                {
                    notifications.Add("K2iqMissing");
                    throw new QUARORO.Scanner.SciException(QUARORO.Scanner.SciExceptionNumber.DataErrorK2iqMissing, "Error", "Data", "K2iq data failed ([K2iqMissing])", "Operation cancelled");
                }
                for (int i = 0; i < k2iqdata.Fraud.Length; i++)
                {
                    if ((k2iqdata.Fraud[i].ResultsEnum == null) && (k2iqdata.Fraud[i].ResultsRaw == null))
                    {
                        notifications.Add("K2iqMissing");
                        throw new QUARORO.Scanner.SciException(QUARORO.Scanner.SciExceptionNumber.DataErrorK2iqMissing, "Error", "Data", "K2iq data failed ([K2iqMissing])", "Operation cancelled");
                    }
                }
            }
            catch (QUARORO.Scanner.SciException e)
            {
                // This warning is thrown from inside the catch, so StopOnError does not apply and
                // the operation ends. Its description names ScanSingleItem whatever the start type
                // was.
                if (e.Description.Contains("[SpecTemp]"))
                {
                    throw new QUARORO.Scanner.SciException(0x0214, "Warning", "Scanner", "ScanSingleItem failed (" + e.Message + ")", e.Action);
                }

                if (_operationStart.Details.K2iq.StopOnError)
                {
                    _loggerWorker.LogError("GatherK2iqData Exception", TRACENAME + "GatherK2iqData - [Code: Exception] [Description: " + e.Message + "] [Action: " + e.Action + "]");
                    throw e;
                }
                else
                {
                    _loggerWorker.LogError("GatherK2iqData Exception", TRACENAME + "GatherK2iqData - [Code: Exception] [Description: " + e.Message + "] [Action: No data returned]");
                    exceptions.Add(QUARORO.Sci.Xml.SolveVik.CreateExceptionData(e.Number, e.Level, e.Code, e.Description, "No data returned"));
                }
            }

            return k2iqdata;
        }

        /// <summary>
        /// Copies collected diagnostic blocks into an array in order; an empty list gives null, so
        /// the response carries no diagnostics element.
        /// </summary>
        private QUARORO.Sci.Xml.DiagnosticData[] GatherDiagnosticsData(List<QUARORO.Sci.Xml.DiagnosticData> diagnostics)
        {
            _loggerWorker.Trace(TRACENAME + "GatherDiagnosticsData");
            int i = 0;

            try
            {
                if (diagnostics.Count > 0)
                {
                    _loggerWorker.Trace(TRACENAME + "GatherDiagnosticsData count " + diagnostics.Count.ToString());
                    QUARORO.Sci.Xml.DiagnosticData[] diagnosticdata = new QUARORO.Sci.Xml.DiagnosticData[diagnostics.Count];
                    for (i = 0; i < diagnostics.Count; i++)
                    {
                        diagnosticdata[i] = diagnostics[i];
                    }
                    return diagnosticdata;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Appends the new entries after the response's existing ones, for example 1 existing and 2
        /// new give an array of 3 in that order. Returns null when both are empty. The finally
        /// block always clears the new list, so an entry is never reported twice.
        /// </summary>
        private QUARORO.Sci.Xml.ExceptionData[] GatherExceptionData(QUARORO.Sci.Xml.ExceptionData[] originalexceptions, ref List<QUARORO.Sci.Xml.ExceptionData> newexceptions)
        {
            _loggerWorker.Trace(TRACENAME + "GatherExceptionData");
            int i = 0;

            try
            {
                int iOrg = 0;
                int iNew = 0;

                if (originalexceptions != null)
                {
                    iOrg = originalexceptions.Length;
                }
                if (newexceptions != null)
                {
                    iNew = newexceptions.Count;
                }

                if ((iOrg + iNew) > 0)
                {
                    _loggerWorker.Trace(TRACENAME + "GatherResponseDataExceptions count " + (iOrg + iNew));
                    QUARORO.Sci.Xml.ExceptionData[] exceptiondata = new QUARORO.Sci.Xml.ExceptionData[iOrg + iNew];
                    for (i = 0; i < iOrg; i++)
                    {
                        exceptiondata[i] = originalexceptions[i];
                    }
                    for (i = 0; i < iNew; i++)
                    {
                        exceptiondata[iOrg + i] = newexceptions[i];
                    }
                    return exceptiondata;
                }
            }
            catch
            {
            }
            finally
            {
                // Clearing here is what lets callers reuse one exceptions list across several
                // queued responses.
                newexceptions.Clear();
            }
            return null;
        }

        /// <summary>
        /// Appends each new notification in brackets, skipping any already present, and clears the
        /// new list. For example, existing [Hold] plus new Hold and Accepted gives
        /// [Hold][Accepted].
        /// </summary>
        private string GatherNotifications(string originalnotifications, ref List<string> newnotifications)
        {
            _loggerWorker.Trace(TRACENAME + "GatherNotifications");

            string notifications = string.Empty;
            if (originalnotifications != null)
            {
                notifications = originalnotifications;
            }

            try
            {
                foreach (string s in newnotifications)
                {
                    _loggerWorker.Trace(TRACENAME + "notification - " + s);
                    string s1 = "[" + s + "]";
                    // The duplicate check matches substrings, so the same notification is never
                    // listed twice in one response.
                    if (!notifications.Contains(s1))
                    {
                        notifications += s1;
                    }
                }
            }
            finally
            {
                newnotifications.Clear();
            }
            return notifications;
        }

        /// <summary>
        /// Builds an item reference number from the cached serial number, the days since the fixed
        /// base date padded to 5 digits, and the count padded to 7. For example, serial S1, 1234
        /// days and count 42 give S1012340000042. Counts over 7 digits are not cut.
        /// </summary>
        private string GenerateIrn(int count)
        {
            TimeSpan span = DateTime.Now - _irnBaseDateTime;
            string irn = _scannerDetail.MetaSerialNumber + ((int)span.TotalDays).ToString().PadLeft(5, '0') + count.ToString().PadLeft(7, '0');

            _loggerWorker.Trace(TRACENAME + "GenerateIrn - " + irn);
            return irn;
        }

        /// <summary>
        /// Joins a folder and a file name with one backslash, creating the folder if needed. An
        /// empty folder gives an empty path. For example, data\ and X_Front.bin give
        /// data\X_Front.bin.
        /// </summary>
        private string CreateImageFilename(string filepath, string filename)
        {
            if (string.IsNullOrEmpty(filepath))
            {
                return string.Empty;
            }

            // Trailing backslashes are removed, so the join below never produces a doubled
            // separator.
            if (filepath.EndsWith(@"\"))
            {
                filepath = filepath.TrimEnd(new Char[] { '\\' });
            }

            if (!System.IO.Directory.Exists(filepath))
            {
                System.IO.Directory.CreateDirectory(filepath);
            }

            // The backslash separator is fixed, matching the Windows paths the trimming above
            // expects.
            filepath = filepath + @"\" + filename;
            return filepath;
        }

        /// <summary>
        /// Stamps the response with UTC time, merges and clears the pending exceptions and
        /// notifications, serializes it and sends it on the message queue. A null response is
        /// skipped without clearing the lists. A failure during merging or serialization adds a
        /// malformed-response error, merges again and sets Error.
        /// </summary>
        private void QueueResponse(ref QUARORO.Sci.Xml.ResponseData responsedata, ref List<QUARORO.Sci.Xml.ExceptionData> exceptions, ref List<string> notifications)
        {
            if (responsedata == null)
            {
                return;
            }
            string responseXml = string.Empty;
            try
            {
                // UTC timestamp with milliseconds, for example 2024-01-02T03:04:05.678 for that
                // UTC instant.
                responsedata.TimeStamp = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff");
                // Merging clears the caller's lists, so a response built later from the same lists
                // holds only entries added after this one.
                responsedata.Exception = GatherExceptionData(responsedata.Exception, ref exceptions);
                responsedata.Notifications = GatherNotifications(responsedata.Notifications, ref notifications);
                responseXml = QUARORO.Sci.Xml.SolveVik.SerializeObject(responsedata);

                _loggerWorker.Trace(TRACENAME + "QueueResponse messagesize: " + responseXml.Length);
            }
            catch (Exception e)
            {
                // In the fallback path the response is only stamped and merged again, not
                // serialized, so responseXml still holds whatever was produced before the failure.
                _loggerWorker.Trace(TRACENAME + "QueueResponse - EXCEPTION - " + e.Message);
                exceptions.Add(QUARORO.Sci.Xml.SolveVik.CreateExceptionData(QUARORO.Scanner.SciExceptionNumber.DataErrorExceptionMalformedResponse, "Error", "Data", "Exception (" + e.Message + ")", "Operation continuing"));
                responsedata.TimeStamp = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff");
                responsedata.Exception = GatherExceptionData(responsedata.Exception, ref exceptions);
                responsedata.Notifications = GatherNotifications(responsedata.Notifications, ref notifications);
                State = "Error";
            }

            // Sent on every path after the null check, including the fallback, where the string
            // may be empty.
            SciMessageQueue.SendMessage(responseXml);
        }
    }
}
