/*
 * Wraps the native QuaroroSimApi.dll scanner functions, imported here with the cdecl convention,
 * and turns their integer statuses into a bool, a byte or a reply enum for the worker. Most
 * methods follow the same pattern. They log the entry and call the native function. On a managed
 * exception they substitute ECXSCANNEREXCEPTION when no failure code was returned yet. Then they
 * call TraceSimDevice so the library's own trace text reaches the worker log. Unmanaged blocks for
 * command messages, item buffers and virtual endorsement data are allocated with AllocHGlobal just
 * before the native call and freed in finally blocks. StartUp records the agent version that
 * AgentVersion exposes.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

using QUARORO.Sci.Log;
using QUARORO.Sci.Xml;

namespace QUARORO.Scanner
{
    /// <summary>
    /// Simplicity API Wrapper
    /// </summary>
  
    internal class ScannerApi
    {
        #region Constants

        /// <summary>
        /// Native calls return 0 on success.
        /// </summary>
        private const int SIMPLICITYSUCCESS = 0;
        /// <summary>
        /// Returned by SIM_GetImage. GetImage reports it through its virtualendorsementfailure flag
        /// and then treats the call as successful.
        /// </summary>
        private const int SIMPLICITYVIRTUALENDORSEMENTFAILURE = -13003;
        /// <summary>
        /// Substituted for the status when a managed exception occurs before the native call
        /// returned a failure code. Cast to a byte in LoadItemBuffers and SetItemBuffer, it comes
        /// out as 208 (0xD0).
        /// </summary>
        private const int ECXSCANNEREXCEPTION = -48;

        /// <summary>
        /// Prefix on every log line written by this class.
        /// </summary>
        private const string TRACENAME =  "WORKER - SimplicityApiWrap - ";

        #endregion

        #region Member data

        /// <summary>
        /// Shared logger handed in by the constructor. Every method writes through it.
        /// </summary>
        private LogWriter _loggerWorker = null;

        /// <summary>
        /// Reusable buffer filled by SIM_GetTrace. Its capacity, 10000 at construction, is the size
        /// passed to the native call, and TraceSimDevice empties it after each read.
        /// </summary>
        private StringBuilder _trace = new StringBuilder(10000);
        /// <summary>
        /// Empty until StartUp runs, then either the dotted version text or "Error".
        /// </summary>
        private string _agentVersion = string.Empty;
        #endregion
        #region Constructor

        /// <summary>
        /// The logger is taken by ref, but only the reference is kept. Because it is traced at
        /// once, a null logger fails here rather than later.
        /// </summary>
        internal ScannerApi(ref LogWriter loggerworker)
        {
            _loggerWorker = loggerworker;
            _loggerWorker.Trace(TRACENAME + "Constructor");
        }
        #endregion

        #region Internal Properties

        /// <summary>
        /// Version text recorded by the most recent StartUp call.
        /// </summary>
        internal string AgentVersion
        {
            get { return _agentVersion;}
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Returns true only when SIM_IsAlive returns SIMPLICITYSUCCESS. A managed exception from
        /// the call is logged as a warning and yields false.
        /// </summary>
        internal bool IsAlive()
        {
            int status = 0;
            try
            {
                // The inner finally pulls the device trace on a non-success status, even while an
                // exception is propagating to the outer catch. If the call itself throws, status
                // is still 0, so no trace is pulled.
                try
                {
                    status = SIM_IsAlive();
                }
                finally
                {
                    if (status != SIMPLICITYSUCCESS)
                    {
                        TraceSimDevice("SIM_IsAlive ret[" + status.ToString() + "]");
                    }
                }
            }
            catch (Exception ex)
            {
                _loggerWorker.LogWarning(TRACENAME + "IsAlive EXCEPTION - " + ex.Message);
                return false;
            }

            return status == SIMPLICITYSUCCESS;
        }

        /// <summary>
        /// Failures are only logged, so callers get no indication whether shutdown succeeded.
        /// </summary>
        internal void ShutDown()
        {
            _loggerWorker.Trace(TRACENAME + "ShutDown");
            int status = 0;

            try
            {
                try
                {
                    status = SIM_ShutDown();
                }
                finally
                {
                    if (status != SIMPLICITYSUCCESS)
                    {
                        TraceSimDevice("SIM_ShutDown ret[" + status.ToString() + "]");
                    }
                }
            }
            catch (Exception ex)
            {
                _loggerWorker.LogWarning(TRACENAME + "SIM_ShutDown - ret[" + status.ToString() + "]  EXCEPTION - " + ex.Message);
            }
        }

        /// <summary>
        /// A non-negative return from SIM_StartUp is the packed agent version, decoded by
        /// VersionToString. A negative return is forced into the catch by throwing. Either way the
        /// finally stores the resulting text in _agentVersion, and success is decided only by
        /// whether that text is "Error".
        /// </summary>
        internal bool StartUp()
        {
            _loggerWorker.Trace(TRACENAME + "StartUp");

            string agentversion = string.Empty;
            int ret = 0;

            try
            {
                ret = SIM_StartUp();

                if (ret < 0)
                    throw new Exception("StartUp Failed: " + ret.ToString());

                agentversion = VersionToString(ret);

            }
            catch (Exception ex)
            {
                _loggerWorker.Trace(TRACENAME + "SIM_StartUp - ret[" + ret.ToString() + "] EXCEPTION - " + ex.Message);
                if (!(ret < 0))
                    ret = ECXSCANNEREXCEPTION;
                // Any failure, from a negative status or a thrown exception, leaves the version as
                // "Error", which is what the return value tests.
                agentversion = "Error";
                
            }
            finally
            {
                TraceSimDevice("SIM_StartUp agentversion[" + agentversion + "]");
                _agentVersion = agentversion;
            }

            return !agentversion.Equals("Error");
        }

        /// <summary>
        /// Succeeds only when SIM_LoadFraudRcp returns SIMPLICITYSUCCESS. The device trace is
        /// pulled after every attempt, including one whose call throws.
        /// </summary>
        internal bool LoadFraudRcp(byte fraudmoduleid)
        {
            _loggerWorker.Trace(TRACENAME + "LoadFraudRcp " + fraudmoduleid.ToString());
            int ret = 0;

            try
            {
                try
                {
                    ret = SIM_LoadFraudRcp(fraudmoduleid);
                }
                finally
                {
                    TraceSimDevice("SIM_LoadFraudRcp " + fraudmoduleid.ToString() + " ret[" + ret.ToString() + "]");
                }
            }
            catch (Exception ex)
            {
                _loggerWorker.LogWarning(TRACENAME + "SIM_LoadFraudRcp " + fraudmoduleid.ToString() + " - ret[" + ret.ToString() + "]  EXCEPTION - " + ex.Message);
                if (ret == SIMPLICITYSUCCESS)
                    ret = ECXSCANNEREXCEPTION;
            }

            return (ret == SIMPLICITYSUCCESS);
        }

        internal string VersionToString(int version)
        {
            string readableversion = string.Empty;
            int parts = 0;
            string versionstring = version.ToString("X8");

            parts = int.Parse(versionstring.Substring(0, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            readableversion = parts.ToString() + ".";

            parts = int.Parse(versionstring.Substring(2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            readableversion += parts.ToString() + ".";

            parts = int.Parse(versionstring.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            readableversion += parts.ToString() + ".";

            parts = int.Parse(versionstring.Substring(6, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            readableversion += parts.ToString();

            return readableversion;
        }

        /// <summary>
        /// Asks the device to load the item buffers selected by bufferids and returns the status
        /// cast to a byte. The result is 0 on success and otherwise a bitmask of the buffers that
        /// failed, which is decoded against DataBufferType only for logging. The cast keeps only
        /// the low eight bits of the status.
        /// </summary>
        internal byte LoadItemBuffers(int imagerid, byte bufferids)
        {
            _loggerWorker.Trace(TRACENAME + "LoadItemBuffers imagerid: " + imagerid.ToString() + "buffers: 0x" + bufferids.ToString("X2"));
            int ret = 0;

            try
            {
                ret = SIM_LoadItemBuffers(imagerid, bufferids);
            }
            catch (Exception ex)
            {
                _loggerWorker.Trace(TRACENAME + "SIM_LoadItemBuffers - ret[" + ret.ToString() + "] EXCEPTION - " + ex.Message);
                if (ret == SIMPLICITYSUCCESS)   // If we didn't already have a request failure return an exception error
                    ret = ECXSCANNEREXCEPTION;
            }
            finally
            {
                TraceSimDevice("SIM_LoadItemBuffers ret[" + ret.ToString() + "]");
            }

            // ECXSCANNEREXCEPTION is excluded here because it is not a mask. Example: a return of
            // (int)ImageFrontBuffer | (int)MicrBuffer logs "[FrontImage][Micr]".
            if (ret != SIMPLICITYSUCCESS && ret != ECXSCANNEREXCEPTION)
            {
                string buffers = string.Empty;
                if ((ret & (int)DataBufferType.ImageFrontBuffer) > 0)
                    buffers += "[FrontImage]";

                if ((ret & (int)DataBufferType.ImageBackBuffer) > 0)
                    buffers += "[BackImage]";

                if ((ret & (int)DataBufferType.AuxImageFrontBuffer) > 0)
                    buffers += "[AuxFrontImage]";

                if ((ret & (int)DataBufferType.AuxImageBackBuffer) > 0)
                    buffers += "[AuxBackImage]";

                if ((ret & (int)DataBufferType.MicrBuffer) > 0)
                    buffers += "[Micr]";

                if ((ret & (int)DataBufferType.ReferenceImageBuffer) > 0)
                    buffers += "[ReferenceImage]";

                _loggerWorker.Trace(TRACENAME + "SIM_LoadItemBuffers failed [ret: " + ret.ToString() + "] buffer failures " + buffers);
            }

            return (byte)ret;
        }

        /// <summary>
        /// Copies buffer into a temporary unmanaged block for SIM_SetItemBuffer and frees it in
        /// finally after the call. A null buffer is sent as IntPtr.Zero with size 0. An empty
        /// non-null array throws at buffer[0], and the catch turns that into ECXSCANNEREXCEPTION.
        /// Returns the status as a byte, with 0 meaning success.
        /// </summary>
        internal byte SetItemBuffer(int imagerid, DataBufferType bufferid, byte[] buffer)
        {
            _loggerWorker.Trace(TRACENAME + "SetItemBuffer imagerid: " + imagerid.ToString() + "bufferid: " + bufferid.ToString() + " buffer: lenght - 0x" + (buffer != null ? buffer.Length : 0).ToString("X2"));
            int ret = 0;
            int size = 0;
            IntPtr bufferUnmanaged = IntPtr.Zero;

            try
            {
                if (buffer != null)
                {
                    // For a byte array the element size is 1, so size equals buffer.Length.
                    size = Marshal.SizeOf(buffer[0]) * buffer.Length;
                    bufferUnmanaged = Marshal.AllocHGlobal(size);

                    // Copy the buffer to the unmanged memory
                    Marshal.Copy(buffer, 0, bufferUnmanaged, size);
                }

                ret = SIM_SetItemBuffer(imagerid, (byte)bufferid, bufferUnmanaged, size);
            }
            catch (Exception ex)
            {
                _loggerWorker.Trace(TRACENAME + "SIM_SetItemBuffer - ret[" + ret.ToString() + "] EXCEPTION - " + ex.Message);
                if (ret == SIMPLICITYSUCCESS)   // If we didn't already have a request failure return an exception error
                    ret = ECXSCANNEREXCEPTION;
            }
            finally
            {
                if (bufferUnmanaged != IntPtr.Zero)
                    Marshal.FreeHGlobal(bufferUnmanaged);

                TraceSimDevice("SIM_SetItemBuffer ret[" + ret.ToString() + "]");
            }

            return (byte)ret;
        }

        /// <summary>
        /// ecxmicrdata is created before the call so the out parameter is assigned on every path.
        /// SIM_GetCodeline fills it through the ref, and the result tells whether the native call
        /// reported success.
        /// </summary>
        internal bool GetCodeline(int scannerid, int micrfont, out ECX_MICRDATA ecxmicrdata)
        {
            _loggerWorker.Trace(TRACENAME + "GetCodeline");
            int ret = 0;
            ecxmicrdata = new ECX_MICRDATA();
            
            try
            {
                ret = SIM_GetCodeline(scannerid, micrfont, ref ecxmicrdata);
            }
            catch (Exception ex)
            {
                _loggerWorker.Trace(TRACENAME + "SIM_GetCodeline - ret[" + ret.ToString() + "] EXCEPTION - " + ex.Message);
                if (ret == SIMPLICITYSUCCESS)   // If we didn't already have a request failure return an exception error
                    ret = ECXSCANNEREXCEPTION;
            }
            finally
            {
                TraceSimDevice("SIM_GetCodeline ret[" + ret.ToString() + "]");
            }

            return ret == SIMPLICITYSUCCESS;
        }

        /// <summary>
        /// Builds the request structure and metadata from imagedataparams and lets SIM_GetImage
        /// fill ecximagedata. Afterwards it frees the virtual endorsement block that NewEcxMetaData
        /// allocated. virtualendorsementfailure keeps the caller's value unless the endorsement
        /// failure code comes back, in which case it is set to true.
        /// </summary>
        internal bool GetImage(int scannerid, ImageDataParams imagedataparams, out ECX_IMAGEDATA ecximagedata, ref bool virtualendorsementfailure)
        {
            _loggerWorker.Trace(TRACENAME + "GetImage(" + imagedataparams.Surface.ToString() + ")");

            int ret = 0;
            ecximagedata = NewEcxImageData(imagedataparams);
            ECX_METADATA metadata = NewEcxMetaData(imagedataparams);

            try
            {
                ret = SIM_GetImage(scannerid, ref ecximagedata, ref metadata);
            }
            catch (Exception ex)
            {
                _loggerWorker.Trace(TRACENAME + "SIM_GetImage - ret[" + ret.ToString() + "] EXCEPTION - " + ex.Message);
                if (ret == SIMPLICITYSUCCESS)   // If we didn't already have a request failure return an exception error
                    ret = ECXSCANNEREXCEPTION;

            }

            finally
            {
                TraceSimDevice("SIM_GetImage ret[" + ret.ToString() + "]");
                // Freed only after the native call, because that call reads the block. The pointer
                // is non-zero only when virtual endorsement was enabled.
                if (metadata.VirtualEndorsement.Data != IntPtr.Zero)
                    Marshal.FreeHGlobal(metadata.VirtualEndorsement.Data);
            }

            // The image is treated as delivered and only the endorsement is reported as failed, so
            // the method returns true.
            if (ret == SIMPLICITYVIRTUALENDORSEMENTFAILURE)
            {
                virtualendorsementfailure = true;
                ret = SIMPLICITYSUCCESS;
            }
            
            return ret == SIMPLICITYSUCCESS;
        }

        /// <summary>
        /// Copies the zone geometry, id, orientation and font into the structure passed by ref.
        /// SIM_GetOcr receives the zone to read and returns its results in the same ecxocrzone.
        /// </summary>
        internal bool GetOcr(int scannerid, int omnifont, ZoneDetail zonedetail, out ECX_OCR_ZONE ecxocrzone)
        {
            _loggerWorker.Trace(TRACENAME + "GetOcr");

            int ret = 0;

            ecxocrzone = new ECX_OCR_ZONE();
            ecxocrzone.ZoneId = zonedetail.Id;
            ecxocrzone.OmniFont = omnifont;
            ecxocrzone.X = zonedetail.X;
            ecxocrzone.Y = zonedetail.Y;
            ecxocrzone.W = zonedetail.W;
            ecxocrzone.H = zonedetail.H;
            ecxocrzone.Orientation = zonedetail.Orientation;

            try
            {
                ret = SIM_GetOcr(scannerid, ref ecxocrzone);
            }
            catch (Exception ex)
            {
                _loggerWorker.Trace(TRACENAME + "SIM_GetOcr - ret[" + ret.ToString() + "] EXCEPTION - " + ex.Message);
                if (ret == SIMPLICITYSUCCESS)   // If we didn't already have a request failure return an exception error
                    ret = ECXSCANNEREXCEPTION;
            }
            finally
            {
                TraceSimDevice("SIM_GetOcr ret[" + ret.ToString() + "]");
            }

            return ret == SIMPLICITYSUCCESS;
        }

        /// <summary>
        /// bitmap is replaced only on success, with a managed copy of BmpSize bytes from the native
        /// Bmp pointer. On failure the caller's array is left unchanged.
        /// </summary>
        internal bool GetEndorseBitmap(string endorsetext, bool bold, ref byte[] bitmap)
        {
            _loggerWorker.Trace(TRACENAME + "GetEndorseBitmap bold " + bold.ToString());
            int ret = 0;
            ECX_ENDORSE_BMP ecxbmp = new ECX_ENDORSE_BMP();

            try
            {
                ret = SIM_GetEndorseBitmap(endorsetext, bold, ref ecxbmp);
            }
            catch (Exception ex)
            {
                _loggerWorker.Trace(TRACENAME + "SIM_GetEndorseBitmap - ret[" + ret.ToString() + "] EXCEPTION - " + ex.Message);
                if (ret == SIMPLICITYSUCCESS)   // If we didn't already have a request failure return an exception error
                    ret = ECXSCANNEREXCEPTION;
            }
            finally
            {
                TraceSimDevice("SIM_GetEndorseBitmap ret[" + ret.ToString() + "]");
            }

            if (ret == SIMPLICITYSUCCESS)
            {
                bitmap = new byte[ecxbmp.BmpSize];
                Marshal.Copy(ecxbmp.Bmp, bitmap, 0, ecxbmp.BmpSize);
            }

            return ret == SIMPLICITYSUCCESS;
        }

        /// <summary>
        /// Returns true only when SIM_ValidateLicenseCode returns 0. An exception becomes
        /// ECXSCANNEREXCEPTION and therefore false.
        /// </summary>
        internal bool ValidateLicenseCode(byte licenseid, uint licensecode, string serialnumber)
        {
            int ret = 0;
 

            try
            {
                ret = SIM_ValidateLicenseCode(licenseid, licensecode, serialnumber);
            }
            catch (Exception ex)
            {
                _loggerWorker.Trace(TRACENAME + "SIM_ValidateLicenseCode - ret[" + ret.ToString() + "] EXCEPTION - " + ex.Message);
                if (ret == 0)   // If we didn't already have a request failure return an exception error
                    ret = ECXSCANNEREXCEPTION;
            }
            finally
            {
                TraceSimDevice("SIM_ValidateLicenseCode ret[" + ret.ToString() + "]");
            }

            return ret == 0;
        }

        /// <summary>
        /// Sends one command through SIM_ExecuteCommand with an optional message and an optional
        /// reply buffer, where a replymessagemaxsize of 0 requests no reply buffer. The native
        /// status goes through DecodeReply, and any result other than RDMPOS_OK is thrown into the
        /// catch so it is logged once with the accumulated log text. The decoded value is returned.
        /// Both unmanaged blocks are freed in finally, after the device trace is pulled with the
        /// same log text.
        /// </summary>
        internal RdmposReplyType ExecuteCommand(string cmdstring, byte cmd, byte[] cmdmsg, ref byte[] reply, uint replymessagemaxsize)
        {
            RdmposReplyType ret = RdmposReplyType.RDMPOS_OK;
            IntPtr replyptr = IntPtr.Zero;
            int cmdmsgsize = 0;
            IntPtr cmdmsgptr = IntPtr.Zero;
            StringBuilder log = new StringBuilder();

  
                try
                {
                    // The reply block is sized to the caller's maximum, and the native call
                    // reports the actual size through replysizereceived.
                    if (replymessagemaxsize != 0)
                    {
                        log.Append("reply requested["+ replymessagemaxsize.ToString() + " bytes]");
                        replyptr = Marshal.AllocHGlobal((int)replymessagemaxsize);
                        log.Append(" length[" + replymessagemaxsize.ToString() + "] ");
                    }

                    log.Append("cmd[" + cmdstring + " - 0x" + cmd.ToString("X2") + "]");
                    if (cmdmsg != null)
                    {
                        // An empty non-null cmdmsg throws here, and the catch then returns
                        // RDMCMD_REPLYERR_UNKNOWN.
                        cmdmsgsize = Marshal.SizeOf(cmdmsg[0]) * cmdmsg.Length;
                        cmdmsgptr = Marshal.AllocHGlobal(cmdmsgsize);
                        Marshal.Copy(cmdmsg, 0, cmdmsgptr, cmdmsgsize);
                        log.Append(" msgsz[" + cmdmsgsize.ToString() + "]" + BytesHexString(" msg", cmdmsg));
                    }
   
                    // Passed in as the capacity and overwritten by the native call with the reply
                    // size it produced.
                    uint replysizereceived = replymessagemaxsize;
                    int replycode = SIM_ExecuteCommand(cmd, cmdmsgptr, (uint)cmdmsgsize, replyptr, ref replysizereceived);
       
                    ret = DecodeReply(replycode); 
                    // Positive codes print as hex and zero or negative ones in decimal. For
                    // example, 5 becomes "0x05" and -2 stays "-2".
                    string replycodehex = (replycode > 0) ? "0x" + replycode.ToString("X2") : replycode.ToString();

                    

                    if (replysizereceived != 0)
                    {
                        // reply is sized to the reported length even when that exceeds the buffer.
                        // Only up to replymessagemaxsize bytes are copied, so any extra elements
                        // stay zero.
                        reply = new byte[replysizereceived];

                        if (replysizereceived > replymessagemaxsize)
                        {
                            _loggerWorker.LogWarning(TRACENAME + "SIM_ExecuteCommand: replymessagesize " + replysizereceived.ToString() + " is bigger than replymessagemaxsize " + replymessagemaxsize.ToString());
                        }

                        // On a communication error the reply bytes are not copied, so reply stays
                        // an all-zero array of the reported size.
                        if (ret != RdmposReplyType.RDMCMD_REPLYERR_COMMUNICATION)
                        {
                            Marshal.Copy(replyptr, reply, 0, (int)Math.Min(replysizereceived, replymessagemaxsize));
                            log.Append(BytesHexString(" reply[" + reply.Length.ToString() + "]", reply) + " ret[" + ret.ToString() + "(" + replycodehex + ")]");
                        }
                    }
                    else
                    {                            
                        log.Append(" ret[" + ret.ToString() + "(" + replycodehex + ")]");
                    }

                    // Throwing routes every failure through the single warning in the catch.
                    if (ret != RdmposReplyType.RDMPOS_OK)
                        throw new System.Exception (" FAILED ");
                    
                    return ret;
                }
                catch (Exception ex)
                {
                    // Timeouts are returned without a warning, unlike other failures.
                    if (ret != RdmposReplyType.RDMCMD_REPLY_TIMEOUT)
                        _loggerWorker.LogWarning(TRACENAME + "SIM_ExecuteCommand: " + log.ToString() + ex.Message);   
                    // An exception before the reply was decoded is no success.
                    if (ret == RdmposReplyType.RDMPOS_OK)
                        ret = RdmposReplyType.RDMCMD_REPLYERR_UNKNOWN;
                    return ret;
                }
                finally
                {
                    TraceSimDevice("SIM_ExecuteCommand - " + log.ToString());
                    if (cmdmsgptr != IntPtr.Zero)
                        Marshal.FreeHGlobal(cmdmsgptr);
                    if (replyptr != IntPtr.Zero)
                        Marshal.FreeHGlobal(replyptr);
                }

            
        }
        /// <summary>
        /// Sends RDMCMD_SCAN_STATUS_INDICATION with the two-byte message {1, 0} and requests no
        /// reply. The returned status is ignored, so a failure appears only in the log written by
        /// ExecuteCommand.
        /// </summary>
        internal void SignalScanningError()
        {
            // Notify user scanning error
            byte[] cmdmsgbuffer = new byte[2];
            cmdmsgbuffer[0] = 1;
            cmdmsgbuffer[1] = 0;

            byte[] reply = null;

            ExecuteCommand(RdmposCmdType.RDMCMD_SCAN_STATUS_INDICATION.ToString(),
                                 (byte)RdmposCmdType.RDMCMD_SCAN_STATUS_INDICATION,
                                 cmdmsgbuffer,
                                 ref reply, 0);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Copies the caller's image request settings and JPEG constraints into the structure
        /// handed to SIM_GetImage. No unmanaged memory is allocated here.
        /// </summary>
        private ECX_IMAGEDATA NewEcxImageData(ImageDataParams imagedataparams)
        {
            _loggerWorker.Trace(TRACENAME + "NewEcxImageData()");

            ECX_IMAGEDATA ecximagedata = new ECX_IMAGEDATA();
            ecximagedata.Jpeg = new ECX_JPEG_PROPERTIES();

            // Request image parameters for how image will be returned
            ecximagedata.CardScan = imagedataparams.IsCardScan;
            ecximagedata.Surface = imagedataparams.Surface;
            ecximagedata.Targetdpi = imagedataparams.Resolution;
            ecximagedata.Color = imagedataparams.Color;
            ecximagedata.Compressed = imagedataparams.IsCompressed;
            ecximagedata.LittleEndian = imagedataparams.IsIntel;
            ecximagedata.ThresholdId = imagedataparams.ThresholdId;

            ecximagedata.Jpeg.JpegConstraintSizeMax = imagedataparams.JpegConstraints.SizeMax;
            ecximagedata.Jpeg.JpegConstraintSizeMin = imagedataparams.JpegConstraints.SizeMin;
            ecximagedata.Jpeg.JpegConstraintQuality = imagedataparams.JpegConstraints.Quality;
            ecximagedata.Jpeg.JpegConstraintQualityMax = imagedataparams.JpegConstraints.QualityMax;
            ecximagedata.Jpeg.JpegConstraintQualityMin = imagedataparams.JpegConstraints.QualityMin;
            ecximagedata.Jpeg.JpegConstraintEnabled = imagedataparams.JpegConstraints.Enabled;


            return ecximagedata;
        }

        /// <summary>
        /// Builds the metadata passed to SIM_GetImage. imagedataparams.OcrResults must have at
        /// least ten entries, because exactly ten zone results are converted. When virtual
        /// endorsement is enabled, its Base64 data is decoded into an AllocHGlobal block, which
        /// GetImage frees after the native call.
        /// </summary>
        private ECX_METADATA NewEcxMetaData(ImageDataParams imagedataparams)
        {
            _loggerWorker.Trace(TRACENAME + "NewEcxMetaData()");

            ECX_METADATA metadata = new ECX_METADATA();
            metadata.VirtualEndorsement = new ECX_VIRTUAL_ENDORSEMENT();

            metadata.Merchant = imagedataparams.Merchant;
            metadata.Ownercode = imagedataparams.OwnerCode;
            metadata.Micrline = imagedataparams.MicrLine;
            metadata.Irn = imagedataparams.Irn;
            metadata.Amount = imagedataparams.KeyedAmount;
            metadata.Firmware = imagedataparams.Firmware;
            metadata.ScannerSerialNumber  = imagedataparams.ScannerSerialNumber;
            metadata.OcrZoneResults = new ECX_OCR_ZONE_RESULTS[10];
            for (int x = 0; x < 10; x++)
            {
                metadata.OcrZoneResults[x] = NewEcxOcrZoneResult(imagedataparams.OcrResults[x]);
            }
            metadata.VirtualEndorsement.Enabled = imagedataparams.VirtualEndorsement.Enabled;

            if (metadata.VirtualEndorsement.Enabled)
            {
                metadata.VirtualEndorsement.ReferenceEdge = (uint)imagedataparams.VirtualEndorsement.ReferenceEdge;
                metadata.VirtualEndorsement.Orientation = (uint)imagedataparams.VirtualEndorsement.Orientation;
                metadata.VirtualEndorsement.XLength = (uint)imagedataparams.VirtualEndorsement.XLength;
                metadata.VirtualEndorsement.XOffset = (uint)imagedataparams.VirtualEndorsement.XOffset;
                metadata.VirtualEndorsement.YLength = (uint)imagedataparams.VirtualEndorsement.YLength;
                metadata.VirtualEndorsement.YOffset = (uint)imagedataparams.VirtualEndorsement.YOffset;
                metadata.VirtualEndorsement.Type = (uint)imagedataparams.VirtualEndorsement.Type;

                // Spaces are replaced by '+' before decoding. An invalid Base64 string throws
                // FormatException out of this method, and so out of GetImage before any native
                // call.
                byte[] data = Convert.FromBase64String(imagedataparams.VirtualEndorsement.Base64Data.Replace(" ", "+"));
                // For every type except 6, the bytes are decoded as UTF-8 and re-encoded into an
                // array one byte longer, so the last byte stays zero as a terminator.
                if (imagedataparams.VirtualEndorsement.Type != 6) // convert to unicode
                {
                    UTF8Encoding utf8 = new UTF8Encoding();
                    string unicodeString = utf8.GetString(data);
                    data = new byte[utf8.GetByteCount(unicodeString) + 1];
                    utf8.GetBytes(unicodeString).CopyTo(data, 0);
                }
                // DataSize counts one byte more than the array, while the copy below moves only
                // the array itself. Example: 3 decoded bytes become a 4-byte array with its
                // terminator, which gives DataSize 5 and 4 bytes copied.
                metadata.VirtualEndorsement.DataSize = (uint)((Marshal.SizeOf(data[0]) * data.Length) + 1);
                metadata.VirtualEndorsement.Data = Marshal.AllocHGlobal((int)metadata.VirtualEndorsement.DataSize);
                Marshal.Copy(data, 0, metadata.VirtualEndorsement.Data, (int)metadata.VirtualEndorsement.DataSize - 1);
            }

            _loggerWorker.Trace(TRACENAME + "NewEcxMetaData - virtualendorsement.Enabled = " + metadata.VirtualEndorsement.Enabled.ToString());

            return metadata;
        }

        /// <summary>
        /// A disabled zone is returned with only Enabled set. An enabled zone copies its results
        /// into a 256-byte confidence array, so a Confidence array longer than 256 bytes throws on
        /// CopyTo.
        /// </summary>
        private ECX_OCR_ZONE_RESULTS NewEcxOcrZoneResult(OcrZoneResults ocrzoneresults)
        {
            ECX_OCR_ZONE_RESULTS ecxocrzoneresult = new ECX_OCR_ZONE_RESULTS();
            ecxocrzoneresult.Enabled = ocrzoneresults.Enabled;
            if (ocrzoneresults.Enabled)
            {
                _loggerWorker.Trace(TRACENAME + "NewEcxOcrZoneResult()");
                ecxocrzoneresult.OmniFont = (uint)ocrzoneresults.OmniFont;
                ecxocrzoneresult.OptionsResults = ocrzoneresults.OptionsResults;
                ecxocrzoneresult.Id = ocrzoneresults.Id;
                ecxocrzoneresult.RecognitionResult = ocrzoneresults.Data;
                ecxocrzoneresult.ResultLength = ocrzoneresults.ResultsLength;
                ecxocrzoneresult.ConfidenceResults = new byte[256];
                ocrzoneresults.Confidence.CopyTo(ecxocrzoneresult.ConfidenceResults, 0);
            }
            return ecxocrzoneresult;
        }

        /// <summary>
        /// Formats bytes as space-separated "0xNN" values inside brackets after header. Arrays
        /// under 256 bytes are printed whole, and longer ones print the first 50 and last 50 with a
        /// middle marker. Example: 300 bytes print 50 values, then "...200 bytes...", then 50
        /// values.
        /// </summary>
        private string BytesHexString(string header, byte[] bytes)
        {
            StringBuilder log = new StringBuilder();
            log.Append(header + "[");
            if (bytes.Length < 256)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    log.Append("0x" + bytes[i].ToString("X2"));
                    if (i < bytes.Length - 1)
                        log.Append(" ");
                }
            }
            else
            {
                for (int i = 0; i < 50; i++)
                {
                    log.Append("0x" + bytes[i].ToString("X2"));
                    log.Append(" ");
                }

                log.Append("..." + (bytes.Length - 100).ToString() + " bytes...");

                for (int i = 50; i > 0; i--)
                {
                    log.Append("0x" + bytes[bytes.Length - i].ToString("X2"));
                    log.Append(" ");
                }
            }

            log.Append("]");
            return log.ToString();
        }

        /// <summary>
        /// Maps a native status to RdmposReplyType. The listed reply codes map to themselves, both
        /// agent USB timeouts collapse into RDMCMD_REPLYERR_COMMUNICATION, and any other code
        /// becomes RDMCMD_REPLYERR_UNKNOWN.
        /// </summary>
        private RdmposReplyType DecodeReply(int replycode)
        {
            switch (replycode)
            {
                case (int)RdmposReplyType.RDMPOS_OK:
            return RdmposReplyType.RDMPOS_OK;
                case (int)AgentDllReplyType.RDMSIMAGENT_ERR_USB_RX_TIMEOUT:
                case (int)AgentDllReplyType.RDMSIMAGENT_ERR_USB_TX_TIMEOUT:
            return RdmposReplyType.RDMCMD_REPLYERR_COMMUNICATION;
                case (int)RdmposReplyType.RDMCMD_REPLY_TIMEOUT:
            return RdmposReplyType.RDMCMD_REPLY_TIMEOUT;
                case (int)RdmposReplyType.RDMCMD_REPLYERR_INCOMPLETE:
            return RdmposReplyType.RDMCMD_REPLYERR_INCOMPLETE;
                case (int)RdmposReplyType.RDMCMD_REPLYERR_ID_IMAGING_NOT_AVAIL:
            return RdmposReplyType.RDMCMD_REPLYERR_ID_IMAGING_NOT_AVAIL;
                case (int)RdmposReplyType.RDMCMD_REPLYERR_INVALID_STATE:
            return RdmposReplyType.RDMCMD_REPLYERR_INVALID_STATE;
                case (int)RdmposReplyType.RDMCMD_REPLYERR_MSR_DATA_NOT_AVAIL:
            return RdmposReplyType.RDMCMD_REPLYERR_MSR_DATA_NOT_AVAIL;
                case (int)RdmposReplyType.RDMCMD_REPLYERR_INVALID_PARAMETER:
            return RdmposReplyType.RDMCMD_REPLYERR_INVALID_PARAMETER;   
                case (int)RdmposReplyType.RDMCMD_REPLYERR_UNDEFINED_CMD:
            return RdmposReplyType.RDMCMD_REPLYERR_UNDEFINED_CMD;
                case (int)RdmposReplyType.RDMCMD_REPLYERR_ERROR:
            return RdmposReplyType.RDMCMD_REPLYERR_ERROR;
                default:
                    return RdmposReplyType.RDMCMD_REPLYERR_UNKNOWN;
            }
        }

        /// <summary>
        /// Reads the native trace into the shared _trace buffer, logs it under leader, and clears
        /// the buffer for the next call. If SIM_GetTrace throws, the leader is still logged
        /// together with the error message.
        /// </summary>
        private void TraceSimDevice(string leader)
        {
            try
            {
                SIM_GetTrace(_trace, _trace.Capacity);
                _loggerWorker.Trace(TRACENAME + leader + Environment.NewLine + _trace.ToString());
                _trace.Length = 0;
            }
            catch (Exception ex)
            {
                _loggerWorker.Trace(TRACENAME + leader + Environment.NewLine + "SIM_GetTrace failed - " + ex.Message);
            }
        }
        #endregion

        #region NATIVE API Import
        /// <summary>
        /// Each entry point uses the cdecl convention and returns an int status.
        /// </summary>
        [DllImport("QuaroroSimApi.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int SIM_IsAlive();

        [DllImport("QuaroroSimApi.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int SIM_StartUp();

        [DllImport("QuaroroSimApi.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int SIM_LoadFraudRcp(byte id);

        [DllImport("QuaroroSimApi.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int SIM_ShutDown();

        /// <summary>
        /// replysz is in and out: it carries the buffer capacity going in and the reply length
        /// coming out.
        /// </summary>
        [DllImport("QuaroroSimApi.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int SIM_ExecuteCommand( Byte cmd, IntPtr cmdmsg, uint msgsz, IntPtr reply, ref uint replysz);

        [DllImport("QuaroroSimApi.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int SIM_LoadItemBuffers(int imagerid, Byte buffers);

        [DllImport("QuaroroSimApi.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int SIM_SetItemBuffer(int imagerid, int bufferid, IntPtr buffer, int buffersz);

        [DllImport("QuaroroSimApi.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int SIM_GetImage( int scannerid, ref ECX_IMAGEDATA imagedata, ref ECX_METADATA metadata);

        [DllImport("QuaroroSimApi.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int SIM_GetCodeline(int scannerid, int font, ref ECX_MICRDATA micrdata);

        [DllImport("QuaroroSimApi.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int SIM_GetOcr( int scannerid, ref ECX_OCR_ZONE zone);

        [DllImport("QuaroroSimApi.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int SIM_GetMsrDecode(int trackid, ref ECX_MSR_TRACK track);

        [DllImport("QuaroroSimApi.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int SIM_GetEndorseBitmap(string endorsetext, bool bold, ref ECX_ENDORSE_BMP bmp);

        [DllImport("QuaroroSimApi.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int SIM_ValidateLicenseCode(byte licenseid, uint scannerlicensecode, string serialnumber);

        /// <summary>
        /// Receives the library's trace text into trace, with tracesz being the buffer capacity
        /// that TraceSimDevice passes.
        /// </summary>
        [DllImport("QuaroroSimApi.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int SIM_GetTrace( StringBuilder trace, int tracesz );
        #endregion
    }
}
