/*
 * Checks the client's complete-operation settings against the scanner's capabilities before they
 * are used. Update deserializes the XML request and passes its physical endorsement, frank and
 * metadata sections to private checks. Each check stores its section in Details, switches off or
 * corrects options the scanner cannot honour, and appends one warning ExceptionData per change to
 * the caller's list. Initialize must supply the ScannerDetail before Update, because the
 * endorsement and frank checks read its capabilities. Details keeps the result of the last
 * accepted request and is not reset between calls.
 */
using System;
using Log = QUARORO.Sci.Log;
using QUARORO.Sci.Xml;
using QUARORO.Scanner;
using System.Collections.Generic;

namespace QUARORO.Sci.Man
{
    [Serializable]
    public class OperationComplete
    {
        private const string TRACENAME = "WORKER - OperationComplete - ";
        private Log::LogWriter _loggerWorker = null;
        private CompleteOperationDetail _currentCompleteOperationDetail = null;
        private ScannerDetail _scannerDetail = null;

        public OperationComplete(ref Log::LogWriter loggercontrol)
        {
            _loggerWorker = loggercontrol;
            _currentCompleteOperationDetail = new CompleteOperationDetail();
        }

        public CompleteOperationDetail Details
        {
            get { return _currentCompleteOperationDetail; }
        }

        /// <summary>
        /// Keeps the caller's ScannerDetail reference, so later capability changes in that object
        /// are seen by Update.
        /// </summary>
        public void Initialize(ref ScannerDetail scannerdetail)
        {
            _scannerDetail = scannerdetail;
        }

        /// <summary>
        /// Empty text or a failed deserialize leaves Details unchanged. Otherwise each section of
        /// Details is replaced by the new request's section, even when that section is null.
        /// </summary>
        public void Update(string details, bool isrgb, ref List<ExceptionData> exceptions)
        {
            // Logged before the empty check, so empty requests are traced too.
            _loggerWorker.Trace(TRACENAME + "Update" + Environment.NewLine + details);
            if (String.IsNullOrEmpty(details)) return;

            _loggerWorker.Trace(TRACENAME + "Update" + Environment.NewLine + details);
            // Deserialization goes through SolveVik; a null result is treated like an empty
            // request.
            var ocdetail = (CompleteOperationDetail)SolveVik.DeserializeObject(details, typeof(CompleteOperationDetail));
            if (ocdetail == null) return;

            UpdatePhysicalEndorsement(ocdetail.PhysicalEndorsement, ref exceptions);
            UpdateFrank(ocdetail.Frank, ref exceptions);
            UpdateMetaData(ocdetail.MetaData, isrgb, ref exceptions);
        }

        /// <summary>
        /// The three checks are chained on Enabled: once one disables the endorsement, the later
        /// ones are skipped. At most one disabling warning is added, and the edge is only corrected
        /// for an endorsement that stays enabled.
        /// </summary>
        private void UpdatePhysicalEndorsement(PhysicalEndorsementDetail physicalendorsementdetail, ref List<ExceptionData> operationexceptions)
        {
            // Stored before the null test, so a request without this section clears the previous
            // one.
            _currentCompleteOperationDetail.PhysicalEndorsement = physicalendorsementdetail;
            if (physicalendorsementdetail == null) return;

            _loggerWorker.Trace(TRACENAME + "UpdatePhysicalEndorsement");
            string description;
            string action;
            try
            {
                // The endorsement needs the CapEndorser capability to be Available; Exists alone
                // is not enough.
                if (physicalendorsementdetail.Enabled)
                {
                    if (!_scannerDetail.CapEndorser.Available)
                    {
                        description = "PhysicalEndorsement is unavailable";
                        action = "Setting /CompleteOperationDetail/PhysicalEndorsement/Enabled to 'false'";
                        _loggerWorker.LogWarning(TRACENAME + "UpdatePhysicalEndorsement [Code: Unable] [Description: " + description + "] [Action: " + action + "]");
                        operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningPhysicalEndorsementUnavailable, "Warning", "Config", description, action));
                        physicalendorsementdetail.Enabled = false;
                    }
                }

                if (physicalendorsementdetail.Enabled)
                {
                    // A null or empty Data disables the endorsement instead of endorsing with
                    // nothing.
                    if (string.IsNullOrEmpty(physicalendorsementdetail.Data))
                    {
                        description = "PhysicalEndorsement Data is missing";
                        action = "Setting /CompleteOperationDetail/PhysicalEndorsement/Enabled to 'false'";
                        _loggerWorker.LogWarning(TRACENAME + "UpdatePhysicalEndorsement [Code: Unable] [Description: " + description + "] [Action: " + action + "]");
                        operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningPhysicalEndorsementMissingData, "Warning", "Config", description, action));
                        physicalendorsementdetail.Enabled = false;
                    }
                }

                if (physicalendorsementdetail.Enabled)
                {
                    // A blank edge silently becomes "Trail". Any other value, such as "Lead", adds
                    // ConfigWarningPhysicalEndorsementInvalidEdge and is forced to "Trail", since
                    // only the trailing edge is accepted in this check.
                    if (String.IsNullOrEmpty(physicalendorsementdetail.ReferenceEdge))
                        physicalendorsementdetail.ReferenceEdge = "Trail";

                    if (!physicalendorsementdetail.ReferenceEdge.Equals("Trail"))
                    {
                        description = "PhysicalEndorsement ReferenceEdge '" + physicalendorsementdetail.ReferenceEdge + "' is unavailable during Complete Operation";
                        action = "Setting /CompleteOperationDetail/PhysicalEndorsement/ReferenceEdge to 'Trail'";
                        _loggerWorker.LogWarning(TRACENAME + "UpdatePhysicalEndorsement [Code: Unable] [Description: " + description + "] [Action: " + action + "]");
                        operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningPhysicalEndorsementInvalidEdge, "Warning", "Config", description, action));
                        physicalendorsementdetail.ReferenceEdge = "Trail";
                    }
                }

                // This is the same object stored earlier, now with any corrections applied.
                _currentCompleteOperationDetail.PhysicalEndorsement = physicalendorsementdetail;
                _loggerWorker.Trace(TRACENAME + "UpdatePhysicalEndorsement " + Environment.NewLine + SolveVik.SerializeObject(_currentCompleteOperationDetail.PhysicalEndorsement));
            }
            catch (Exception eX)
            {
                // A failure is only logged. Since Details already holds this object, any
                // corrections made before the failure remain. If Initialize was not called, the
                // capability check throws and ends up here.
                _loggerWorker.LogWarning(TRACENAME + "UpdatePhysicalEndorsement Failed " + eX.Message + Environment.NewLine + SolveVik.SerializeObject(physicalendorsementdetail));
            }
        }

        /// <summary>
        /// Only an enabled frank is checked. If the scanner cannot frank, the frank is disabled.
        /// Otherwise a requested update with a region under 10 has Update cleared while the frank
        /// stays enabled, e.g. RegionLength 8 keeps franking but drops the update.
        /// </summary>
        private void UpdateFrank(FrankDetail frankdetail, ref List<ExceptionData> operationexceptions)
        {
            _currentCompleteOperationDetail.Frank = frankdetail;
            if (frankdetail == null) return;

            _loggerWorker.Trace(TRACENAME + "UpdateFrank");
            string description;
            string action;
            try
            {
                if (frankdetail.Enabled)
                {
                    // Franking is gated on CapFranker.Available, like the endorser check.
                    if (!_scannerDetail.CapFranker.Available)
                    {
                        description = "Frank is unavailable";
                        action = "Setting /CompleteOperationDetail/Frank/Enabled to 'false'";
                        _loggerWorker.LogWarning(TRACENAME + "UpdateFrank [Code: Unable] [Description: " + description + "] [Action: " + action + "]");
                        operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningFrankUnavailable, "Warning", "Config", description, action));
                        frankdetail.Enabled = false;
                    }
                    else
                    {
                        if (frankdetail.Update)
                        {
                            // A RegionLength of 10 or more passes; no upper bound is checked.
                            if (frankdetail.RegionLength < 10)
                            {
                                description = "Frank RegionLength is too short";
                                action = "Setting /CompleteOperationDetail/Frank/Update to 'false'";
                                _loggerWorker.LogWarning(TRACENAME + "UpdateFrank [Code: Unable] [Description: " + description + "] [Action: " + action + "]");
                                operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningFrankRegionTooShort, "Warning", "Config", description, action));
                                frankdetail.Update = false;
                            }
                        }
                    }
                }

                _currentCompleteOperationDetail.Frank = frankdetail;
                _loggerWorker.Trace(TRACENAME + "UpdateFrank " + Environment.NewLine + SolveVik.SerializeObject(_currentCompleteOperationDetail.Frank));
            }
            catch (Exception eX)
            {
                _loggerWorker.LogWarning(TRACENAME + "UpdateFrank Failed " + eX.Message + Environment.NewLine + SolveVik.SerializeObject(frankdetail));
            }
        }

        /// <summary>
        /// MetaData is stored first because UpdateVirtualEndorsement writes into Details.MetaData
        /// and needs it non-null.
        /// </summary>
        private void UpdateMetaData(MetaDataDetail metadatadetail, bool isrgb, ref List<ExceptionData> operationexceptions)
        {
            _currentCompleteOperationDetail.MetaData = metadatadetail;
            if (metadatadetail == null) return;

            _loggerWorker.Trace(TRACENAME + "UpdateMetaData");
            UpdateVirtualEndorsement(metadatadetail.VirtualEndorsement, isrgb, ref operationexceptions);
        }

        /// <summary>
        /// The rgb flag disables virtual endorsement and adds its warning even if the request
        /// already had it disabled. The missing-data check then runs only for an endorsement that
        /// is still enabled, so at most one warning is added per call.
        /// </summary>
        private void UpdateVirtualEndorsement(VirtualEndorsementDetail virtualendorsementdetail, bool isrgb, ref List<ExceptionData> operationexceptions)
        {
            // Written through Details.MetaData, which UpdateMetaData has just set to the object
            // that holds this section.
            _currentCompleteOperationDetail.MetaData.VirtualEndorsement = virtualendorsementdetail;
            if (virtualendorsementdetail == null) return;

            _loggerWorker.Trace(TRACENAME + "UpdateVirtualEndorsement");
            string description;
            string action;
            try
            {
                if (isrgb)
                {
                    description = "VirtualEndorsement is unavailable";
                    action = "Setting /CompleteOperationDetail/MetaData/VirtualEndorsement/Enabled to 'false'";
                    _loggerWorker.LogWarning(TRACENAME + "UpdateVirtualEndorsement [Code: Unable] [Description: " + description + "] [Action: " + action + "]");
                    operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningVirtualEndorsementUnavailable, "Warning", "Config", description, action));
                    virtualendorsementdetail.Enabled = false;
                }

                if (virtualendorsementdetail.Enabled)
                {
                    // Only the presence of Base64Data is checked; its content is not decoded in
                    // this method.
                    if (string.IsNullOrEmpty(virtualendorsementdetail.Base64Data))
                    {
                        description = "VirtualEndorsement Base64Data is missing";
                        action = "Setting /CompleteOperationDetail/MetaData/VirtualEndorsement/Enabled to 'false'";
                        _loggerWorker.LogWarning(TRACENAME + "UpdateVirtualEndorsement [Code: Unable] [Description: " + description + "] [Action: " + action + "]");
                        operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningVirtualEndorsementMissingData, "Warning", "Config", description, action));
                        virtualendorsementdetail.Enabled = false;
                    }
                }

                _currentCompleteOperationDetail.MetaData.VirtualEndorsement = virtualendorsementdetail;
                _loggerWorker.Trace(TRACENAME + "UpdateVirtualEndorsement " + Environment.NewLine + SolveVik.SerializeObject(_currentCompleteOperationDetail.MetaData.VirtualEndorsement));
            }
            catch (Exception eX)
            {
                // Failures are logged and swallowed like the other checks, leaving any earlier
                // changes in Details.
                _loggerWorker.LogWarning(TRACENAME + "UpdateVirtualEndorsement Failed " + eX.Message + Environment.NewLine + SolveVik.SerializeObject(virtualendorsementdetail));
            }
        }
    }
}
