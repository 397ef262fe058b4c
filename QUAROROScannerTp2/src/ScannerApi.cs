/*
 * Wraps the native TP2 scanner library for managed callers. Each wrapper (start-up, shutdown,
 * buffer loading, image, codeline, OCR, MSR and raw commands) follows the same pattern: it calls
 * one native function inside try/catch and turns a managed exception into ECSCANNEREXCEPTION so it
 * never counts as success. In the finally block it pulls the library's trace text into a log. Most
 * wrappers reduce the native return code to a bool that is true only on TP2SUCCESS, while
 * ExecuteCommand maps it to an RdmposReplyType. Every call on an instance shares the same worker
 * logger and one trace buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security;
using System.Runtime.InteropServices;

using QUARORO.Sci.Log;
using QUARORO.Sci.Xml;
using QUARORO.Sci;
using QUARORO.Sci.Man;

namespace QUARORO.Scanner
{
    internal class ScannerApi
    {
        /// <summary>
        /// Prefix put in front of every message this class writes, so its lines can be told apart
        /// in the shared worker log.
        /// </summary>
        private const string TRACENAME = "WORKER - Tp2Device - ";

        #region Dll References

        /// <summary>
        /// Native return code that each wrapper treats as success; every other value makes the
        /// wrapper report failure, except where GetImage converts one.
        /// </summary>
        private const int TP2SUCCESS = 0;
        /// <summary>
        /// GetImage reports this return code to its caller through a flag and then treats the call
        /// as a success.
        /// </summary>
        private const int TP2VIRTUALENDORSEMENTFAILURE = -13003;
        /// <summary>
        /// Set locally when a native call throws before assigning a result, so the initial zero in
        /// ret is not read as success.
        /// </summary>
        private const int ECSCANNEREXCEPTION = -48;     // EcScanner raised an exception
        
        [DllImport("QuaroroTp2Api.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int TP2_IsAlive();

        [DllImport("QuaroroTp2Api.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int TP2_StartUp();

        [DllImport("QuaroroTp2Api.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void TP2_ShutDown();

        /// <summary>
        /// cmdmsg and reply are unmanaged buffers owned and freed by ExecuteCommand; replysz goes
        /// in as the reply buffer size and the native side may change it.
        /// </summary>
        [DllImport("QuaroroTp2Api.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int TP2_ExecuteCommand(
            byte cmd, 
            IntPtr cmdmsg, 
            byte msgsz, 
            IntPtr reply, 
            ref ushort replysz);

        [DllImport("QuaroroTp2Api.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int TP2_LoadItemBuffers();

        [DllImport("QuaroroTp2Api.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int TP2_LoadOmniZone(string zoneid);

        [DllImport("QuaroroTp2Api.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int TP2_GetImage(ref EC_IMAGEDATA imagedata, ref EC_METADATA metadata);


        [DllImport("QuaroroTp2Api.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int TP2_GetCodeline(
            int font,
            ref EC_MICRDATA micrdata);

        [DllImport("QuaroroTp2Api.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int TP2_GetOcr(
            ref EC_OCR_ZONE_RESULTS zone);

        [DllImport("QuaroroTp2Api.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int TP2_GetMsrDecode(int trackid, ref EC_MSR_TRACK track);

        [DllImport("QuaroroTp2Api.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int TP2_GetTrace(System.Text.StringBuilder trace, int tracesz);

        #endregion Dll References


        /// <summary>
        /// Logger given by the owner and used for every trace from this instance, including the
        /// native trace text.
        /// </summary>
        private LogWriter _loggerWorker = null;

        /// <summary>
        /// The logger arrives by ref but only its current reference is stored; later reassignment
        /// by the caller is not seen here.
        /// </summary>
        internal ScannerApi(ref LogWriter loggerworker) 
        {
            _loggerWorker = loggerworker;

            _loggerWorker.Trace(TRACENAME + "Constructor");
        }

        /// <summary>
        /// Receives native trace text in TraceTp2Device; its capacity of 10000 is the size given to
        /// TP2_GetTrace, and it is cleared after each dump.
        /// </summary>
        System.Text.StringBuilder _trace = new System.Text.StringBuilder(10000);

        internal bool IsAlive()
        {
            int ret = 0;

            try
            {
                // Only a zero return means the device answered; any other code gives false.
                if ((ret = TP2_IsAlive()) == TP2SUCCESS)
                {                    
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                // If the call throws, ret is still zero, so the finally block below does not fetch
                // a device trace for this failure.
                _loggerWorker.LogWarning(TRACENAME + "TP2_IsAlive EXCEPTION - " + e.Message);
            }
            finally
            {
                // The device trace is dumped only for a nonzero return, which keeps routine
                // polling out of the log.
                if (ret != TP2SUCCESS)
                {
                    TraceTp2Device("TP2_IsAlive");
                }
            }

            return false;
        }

        internal void ShutDown()
        {
            _loggerWorker.Trace(TRACENAME + "ShutDown");

            try
            {
                // Nothing is returned; failures show up only in the log.
                TP2_ShutDown();
            }
            catch (Exception e)
            {
                _loggerWorker.Trace(TRACENAME + "TP2_ShutDown" + 
                    " - EXCEPTION - " + e.Message);
            }
            finally
            {
                TraceTp2Device("TP2_ShutDown");
            }
        }

        internal bool StartUp()
        {
            _loggerWorker.Trace(TRACENAME + "StartUp");

            int ret = 0;

            try
            {
                ret = TP2_StartUp();
            }
            catch (Exception e)
            {
                _loggerWorker.Trace(TRACENAME + "TP2_StartUp - ret[" + ret.ToString() + "] EXCEPTION - " + e.Message);

                // ret is still zero here because the assignment never ran, so it is replaced with
                // the exception code to make the method return false.
                if (ret == TP2SUCCESS)
                    ret = ECSCANNEREXCEPTION;
            }
            finally
            {
                // Runs on success, failure and exception alike, so the native trace is always
                // logged with the final return code.
                TraceTp2Device("TP2_StartUp ret[" + ret.ToString() + "]");             
            }

            return (ret == TP2SUCCESS);
        }

        internal bool LoadItemBuffers(
            ref bool frontimagebuffer, 
            ref bool backimagebuffer, 
            ref bool micrbuffer)
        {
            _loggerWorker.Trace(TRACENAME + "LoadItemBuffers");

            int ret = 0;

            try
            {
                ret = TP2_LoadItemBuffers();
            }
            catch (Exception e)
            {
                _loggerWorker.Trace(TRACENAME + "TP2_LoadItemBuffers" + 
                    " - ret[" + ret.ToString() + "] EXCEPTION - " + e.Message);

                if (ret == TP2SUCCESS)
                    ret = ECSCANNEREXCEPTION;
            }
            finally
            {
                TraceTp2Device("TP2_LoadItemBuffers" + 
                    " ret[" + ret.ToString() + "]");
            }

            // The exception code carries no buffer bits, so only a real native failure is decoded
            // into the three flags; on success the caller's flags are left untouched.
            if (ret != TP2SUCCESS && ret != ECSCANNEREXCEPTION)
            {
                string failures = string.Empty;

                // Bits 1, 2 and 4 of the return code each mark a failed buffer. For example, ret =
                // 5 gives frontimagebuffer false, backimagebuffer true and micrbuffer false, and
                // logs "[FrontImage][Micr]".
                frontimagebuffer = (ret & 1) == 0;
                if (!frontimagebuffer)
                {
                    failures += "[FrontImage]";
                }

                backimagebuffer = (ret & 2) == 0;
                if (!backimagebuffer)
                {
                    failures += "[BackImage]";
                }

                micrbuffer = (ret & 4) == 0;
                if (!micrbuffer)
                {
                    failures += "[Micr]";
                }

                _loggerWorker.Trace(TRACENAME + "TP2_LoadItemBuffers failed" +
                    " [ret: " + ret.ToString() + "]" +
                    " buffer failures " + failures);
            }

            return (ret == TP2SUCCESS);
        }

        internal bool LoadOmniZone(string zoneid)
        {
            _loggerWorker.Trace(TRACENAME + "LoadOmniZone");

            int ret = 0;

            try
            {
                // The zone id string is handed to the native call as-is through default string
                // marshaling.
                ret = TP2_LoadOmniZone(zoneid);
            }
            catch (Exception e)
            {
                _loggerWorker.Trace(TRACENAME + "TP2_LoadOmniZone" + 
                    " - ret[" + ret.ToString() + "] EXCEPTION - " + e.Message);

                if (ret == TP2SUCCESS)
                    ret = ECSCANNEREXCEPTION;
            }
            finally
            {
                TraceTp2Device("TP2_LoadOmniZone" + 
                    " ret[" + ret.ToString() + "]");
            }

            return (ret == TP2SUCCESS);
        }

        internal bool GetCodeline(
            int micrfont, 
            out EC_MICRDATA ecmicrdata)
        {
            _loggerWorker.Trace(TRACENAME + "GetCodeline");

            int ret = 0;

            // A fresh struct is created before the call, so the out parameter is always assigned,
            // even when the call fails.
            ecmicrdata = new EC_MICRDATA();

            try
            {
                ret = TP2_GetCodeline(micrfont, ref ecmicrdata);
            }
            catch (Exception e)
            {
                _loggerWorker.Trace(TRACENAME + "TP2_GetCodeline" + 
                    " - ret[" + ret.ToString() + "] EXCEPTION - " + e.Message);

                if (ret == TP2SUCCESS)
                    ret = ECSCANNEREXCEPTION;
            }
            finally
            {
                TraceTp2Device("TP2_GetCodeline" + 
                    " ret[" + ret.ToString() + "]");
            }

            return (ret == TP2SUCCESS);
        }

        internal bool GetImage(
            ImageDataParams imagedataparams, 
            out EC_IMAGEDATA ecimagedata,
            ref bool virtualendorsementfailure)
        {
            _loggerWorker.Trace(TRACENAME + "GetImage(" +
                imagedataparams.Surface + ")");

            int ret = 0;

            // The metadata may own an unmanaged virtual endorsement buffer allocated by
            // NewEcMetaData; that buffer is freed below after the native call.
            ecimagedata = NewEcImageData(imagedataparams);

            EC_METADATA metadata = NewEcMetaData(imagedataparams);

            try
            {
                ret = TP2_GetImage(ref ecimagedata, ref metadata);
            }
            catch (Exception e)
            {
                _loggerWorker.Trace(TRACENAME + "TP2_GetImage" + 
                    " - ret[" + ret.ToString() + "] EXCEPTION - " + e.Message);

                if (ret == TP2SUCCESS)
                    ret = ECSCANNEREXCEPTION;
            }
            finally
            {
                TraceTp2Device("TP2_GetImage" + 
                    " ret[" + ret.ToString() + "]");
            }

            // free passed in virtual endorsement if set
            if (metadata.VirtualEndorsement.Data != IntPtr.Zero)
            {
                // The free runs whatever the return code was, so the buffer is released once per
                // GetImage call.
                Marshal.FreeHGlobal(metadata.VirtualEndorsement.Data);
            }

            // An endorsement failure still leaves an image, so the caller is told through the flag
            // and the method returns true.
            if (ret == TP2VIRTUALENDORSEMENTFAILURE)
            {
                virtualendorsementfailure = true;
                ret = TP2SUCCESS;
            }

            return (ret == TP2SUCCESS);
        }

        internal bool GetOcr(
            int omnifont, 
            ZoneDetail zonedetail,
            out EC_OCR_ZONE_RESULTS ecocrzone)
        {
            _loggerWorker.Trace(TRACENAME + "GetOcr");

            int ret = 0;

            ecocrzone = new EC_OCR_ZONE_RESULTS();
            // Only the zone id from zonedetail is passed in; the native call fills the rest of the
            // results.
            ecocrzone.ZoneId = zonedetail.Id;

            try
            {
                ret = TP2_GetOcr(ref ecocrzone);
            }
            catch (Exception e)
            {
                _loggerWorker.Trace(TRACENAME + "TP2_GetOcr" + 
                    " - ret[" + ret.ToString() + "] EXCEPTION - " + e.Message);

                if (ret == TP2SUCCESS)
                    ret = ECSCANNEREXCEPTION;
            }
            finally
            {
                TraceTp2Device("TP2_GetOcr" + 
                    " ret[" + ret.ToString() + "]");
            }

            return (ret == TP2SUCCESS);
        }

        internal bool GetMsr(int track, bool parse, byte[] rawmsr, out EC_MSR_TRACK ecmsrtrack)
        {
            _loggerWorker.Trace(TRACENAME + "GetMsr track " + track.ToString());

            int ret = 0;
            ecmsrtrack = new EC_MSR_TRACK();
            // The native side receives the address of the first byte of rawmsr and its length.
            ecmsrtrack.RawDataPointer = Marshal.UnsafeAddrOfPinnedArrayElement(rawmsr, 0);
            ecmsrtrack.RawDataSize = rawmsr.Length;
            ecmsrtrack.Parse = parse;

            try
            {
                // Track numbers are one-based here and zero-based for the library, so track 1 is
                // sent as 0.
                ret = TP2_GetMsrDecode(track - 1, ref ecmsrtrack);
            }
            catch (Exception e)
            {
                _loggerWorker.Trace(TRACENAME + "TP2_GetMsrDecode" +
                    " - ret[" + ret.ToString() + "] EXCEPTION - " + e.Message);

                if (ret == TP2SUCCESS)
                    ret = ECSCANNEREXCEPTION;
            }
            finally
            {
                TraceTp2Device("TP2_GetMsrDecode" +
                    " ret[" + ret.ToString() + "]");
            }

            return (ret == TP2SUCCESS);
        }

        internal RdmposReplyType ExecuteCommand(
            byte cmd, 
            byte[] cmdmsg)
        {
            // This overload passes a reply size of 0, so no reply buffer is allocated and reply
            // stays null.
            byte[] reply = null;

            return ExecuteCommand(
                    cmd,
                    cmdmsg,
                    0,
                    ref reply);
        }

        internal RdmposReplyType ExecuteCommand(
            byte cmd, 
            byte[] cmdmsg, 
            ref byte[] reply)
        {
            // This overload requests a reply buffer of up to 256 bytes.
            return ExecuteCommand(
                    cmd, 
                    cmdmsg,
                    256,
                    ref reply);
        }
        
        internal RdmposReplyType ExecuteCommand(
            byte cmd, 
            byte[] cmdmsg,
            UInt16 replymessagesize, 
            ref byte[] reply)
        {
            RdmposReplyType retval = RdmposReplyType.RDMPOS_OK;

            IntPtr replymsg = IntPtr.Zero;
            int cmdmsgsize = 0;
            IntPtr cmdmsgunmanaged = IntPtr.Zero;

            StringBuilder tracemsg = new StringBuilder();

            try
            {
                tracemsg.Append("reply requested[" + replymessagesize.ToString());
                // A reply buffer is allocated only when a size is requested; with size 0, replymsg
                // stays IntPtr.Zero.
                if (replymessagesize > 0)
                {
                    replymsg = Marshal.AllocHGlobal(replymessagesize);

                    tracemsg.Append("] length[" + replymessagesize.ToString());
                }

                tracemsg.Append("]");
                tracemsg.Append("cmd[" + ((RdmposCmdType)cmd).ToString() + " - 0x" + cmd.ToString("X2") + "]");
                
                if (cmdmsg != null)
                {
                    // Marshal.SizeOf of a byte is 1, so the size equals the array length. A
                    // non-null but empty array makes cmdmsg[0] throw, which the catch turns into
                    // RDMPOS_NONSCANNERFAILURE.
                    cmdmsgsize = Marshal.SizeOf(cmdmsg[0]) * cmdmsg.Length;
                    cmdmsgunmanaged = Marshal.AllocHGlobal(cmdmsgsize);
                    Marshal.Copy(cmdmsg, 0, cmdmsgunmanaged, cmdmsgsize);

                    tracemsg.Append(" msgsz[" + cmdmsgsize.ToString() + "]" +
                        BytesHexString(" msg", cmdmsg));
                }

                // The message length goes to the library as a byte, and replymessagesize is passed
                // by ref so the library can return the actual reply length.
                int ret = TP2_ExecuteCommand(
                    cmd,
                    cmdmsgunmanaged,
                    (byte)cmdmsgsize,
                    replymsg,
                    ref replymessagesize);

                retval = DecodeReply(ret);

                // Positive codes are traced in hex and zero or negative codes in decimal; for
                // example, 26 becomes "0x1A" and -5 stays "-5".
                string retstr = ret > 0 ? "0x" + ret.ToString("X2") : ret.ToString();

                if (replymessagesize > 0)
                {
                    // The reply is copied into a new managed array sized by the length the library
                    // returned.
                    reply = new byte[replymessagesize];
                    Marshal.Copy(replymsg, reply, 0, replymessagesize);
                    
                    tracemsg.Append(BytesHexString(" reply[" + replymessagesize.ToString() + "]", reply)
                        + " ret[" + retval.ToString() + "(" + retstr + ")]");
                }
                else
                {
                    tracemsg.Append(" ret[" + retval.ToString() + "(" + retstr + ")]");
                }

                if (retval != RdmposReplyType.RDMPOS_OK)
                {
                    // The throw sends any non-OK reply through the catch, so it is logged as a
                    // warning together with the command trace, while retval keeps the decoded
                    // code.
                    throw new Exception(" FAILED ");
                }
            }
            catch (Exception e)
            {
                _loggerWorker.LogWarning(
                    TRACENAME + "TP2_ExecuteCommand: " + 
                    tracemsg.ToString() + 
                    e.Message);

                // An exception before the reply was decoded is no success.
                if (retval == RdmposReplyType.RDMPOS_OK)
                    retval = RdmposReplyType.RDMPOS_NONSCANNERFAILURE;
            }
            finally
            {
                // Logs the command trace and native trace, then frees both unmanaged buffers on
                // every path.
                TraceTp2Device("TP2_ExecuteCommand - " + 
                    tracemsg.ToString());

                if (cmdmsgunmanaged != IntPtr.Zero)
                    Marshal.FreeHGlobal(cmdmsgunmanaged);

                if (replymsg != IntPtr.Zero)
                    Marshal.FreeHGlobal(replymsg);
            }

            return retval;
        }

        /// <summary>
        /// Only the surface and byte order are set before the native call.
        /// </summary>
        private EC_IMAGEDATA NewEcImageData(ImageDataParams imagedataparams)
        {
            _loggerWorker.Trace(TRACENAME + "NewEcImageData()");

            return new EC_IMAGEDATA()
            {
                Surface = imagedataparams.Surface,
                LittleEndian = imagedataparams.IsIntel
            };
        }

        /// <summary>
        /// Builds the metadata passed to TP2_GetImage. When endorsement is enabled it allocates
        /// unmanaged memory that GetImage must free.
        /// </summary>
        private EC_METADATA NewEcMetaData(ImageDataParams imagedataparams)
        {
            _loggerWorker.Trace(TRACENAME + "NewEcMetaData()");

            EC_METADATA metadata = new EC_METADATA();
            metadata.VirtualEndorsement = new EC_VIRTUAL_ENDORSEMENT();
            metadata.Merchant = imagedataparams.Merchant;
            metadata.Ownercode = imagedataparams.OwnerCode;
            metadata.Micrline = imagedataparams.MicrLine;
            metadata.Irn = imagedataparams.Irn;
            metadata.Amount = imagedataparams.KeyedAmount;

            metadata.VirtualEndorsement.Enabled = imagedataparams.VirtualEndorsement.Enabled;
            if (metadata.VirtualEndorsement.Enabled)
            {
                metadata.VirtualEndorsement.ReferenceEdge = (UInt32)imagedataparams.VirtualEndorsement.ReferenceEdge;
                metadata.VirtualEndorsement.Orientation = (UInt32)imagedataparams.VirtualEndorsement.Orientation;
                metadata.VirtualEndorsement.XLength = (UInt32)imagedataparams.VirtualEndorsement.XLength;
                metadata.VirtualEndorsement.XOffset = (UInt32)imagedataparams.VirtualEndorsement.XOffset;
                metadata.VirtualEndorsement.YLength = (UInt32)imagedataparams.VirtualEndorsement.YLength;
                metadata.VirtualEndorsement.YOffset = (UInt32)imagedataparams.VirtualEndorsement.YOffset;
                metadata.VirtualEndorsement.Type = (UInt32)imagedataparams.VirtualEndorsement.Type;
                
                // Each space in the Base64 text is replaced with '+' before decoding; text that is
                // not valid Base64 throws here, outside GetImage's try block.
                byte[] lmsg = Convert.FromBase64String(
                    imagedataparams.VirtualEndorsement.Base64Data.Replace(" ", "+"));

                // type 6 - base64 decoded as-is
                if (imagedataparams.VirtualEndorsement.Type != 6)
                {
                    // append a terminating null to avoid overruns in TP2_GetImage()
                    System.Text.UTF8Encoding encoder = new System.Text.UTF8Encoding();
                    // The bytes go through a UTF-8 round trip and get one extra element, which
                    // stays zero and ends the data.
                    string lmsgstr = encoder.GetString(lmsg);
                    byte[] lmsgbytes = encoder.GetBytes(lmsgstr);
                    lmsg = new byte[lmsgbytes.Length + 1];
                    lmsgbytes.CopyTo(lmsg, 0);
                }

                // DataSize is the array length plus one. For example, 10 decoded bytes of type 5
                // become an 11-byte array, so DataSize is 12 and 11 bytes are copied; with type 6
                // the values are 11 and 10.
                metadata.VirtualEndorsement.DataSize = (uint)(Marshal.SizeOf(lmsg[0]) * lmsg.Length + 1);
                metadata.VirtualEndorsement.Data = Marshal.AllocHGlobal((int)metadata.VirtualEndorsement.DataSize);
                Marshal.Copy(lmsg, 0, metadata.VirtualEndorsement.Data, (int)metadata.VirtualEndorsement.DataSize - 1);
            }

            _loggerWorker.Trace(TRACENAME + "NewEcMetaData" +
                " - virtualendorsement.Enabled = " + imagedataparams.VirtualEndorsement.Enabled.ToString());

            return metadata;
        }

        /// <summary>
        /// Formats bytes for the trace. Arrays under 256 bytes are printed in full; longer ones
        /// show the first 50, the count in between, and the last 50. For example, 300 bytes give 50
        /// values, "...200 bytes..." and 50 more.
        /// </summary>
        private string BytesHexString(string header, byte[] bytes)
        {
            StringBuilder str = new StringBuilder();
            str.Append(header + "[");

            if (bytes.Length < 256)
            {
                // print all
                for (int i = 0; i < bytes.Length; i++)
                {
                    str.Append("0x" + bytes[i].ToString("X2"));

                    if (i < bytes.Length - 1)
                    {
                        str.Append(" ");
                    }
                }
            }
            else
            {

                // print 50
                for (int i = 0; i < 50; i++)
                {
                    str.Append("0x" + bytes[i].ToString("X2"));
                    str.Append(" ");
                }

                // print "...xxx bytes of data..."
                str.Append("..." + (bytes.Length - 100).ToString() + " bytes...");

                // print 50
                for (int i = 50; i > 0; i--)
                {
                    str.Append("0x" + bytes[bytes.Length - i].ToString("X2"));
                    str.Append(" ");
                }
            }

            str.Append("]");

            return str.ToString();
        }

        /// <summary>
        /// Maps a native return code onto the matching RdmposReplyType member; any code not listed
        /// becomes RDMPOS_REPLYERR_UNKNOWN, so unknown device codes never pass as OK.
        /// </summary>
        private RdmposReplyType DecodeReply(int replycode)
        {
            switch (replycode)
            {
                case (int)RdmposReplyType.RDMPOS_OK:
                    return RdmposReplyType.RDMPOS_OK;

                case (int)RdmposReplyType.RDMPOS_REPLYERR_NOCMD:
                    return RdmposReplyType.RDMPOS_REPLYERR_NOCMD;

                case (int)RdmposReplyType.RDMPOS_REPLYERR_UNAVAILABLE:
                    return RdmposReplyType.RDMPOS_REPLYERR_UNAVAILABLE;

                case (int)RdmposReplyType.RDMPOS_REPLYERR_TIMEOUT:
                    return RdmposReplyType.RDMPOS_REPLYERR_TIMEOUT;

                case (int)RdmposReplyType.RDMPOS_REPLYERR_CFG:
                    return RdmposReplyType.RDMPOS_REPLYERR_CFG;

                case (int)RdmposReplyType.RDMPOS_REPLYERR_OUTOFRANGE:
                    return RdmposReplyType.RDMPOS_REPLYERR_OUTOFRANGE;

                case (int)RdmposReplyType.RDMPOS_REPLYERR_UNDEFINED_CMD:
                    return RdmposReplyType.RDMPOS_REPLYERR_UNDEFINED_CMD;

                default:
                    break;
            }

            return RdmposReplyType.RDMPOS_REPLYERR_UNKNOWN;
        }

        /// <summary>
        /// Called from finally blocks, so it catches its own exceptions to keep a tracing failure
        /// from replacing the wrapped call's result.
        /// </summary>
        private void TraceTp2Device(string leader)
        {
            try
            {
                // The library fills the shared buffer up to its capacity.
                TP2_GetTrace(_trace, _trace.Capacity);

                _loggerWorker.Trace(
                    TRACENAME + leader +
                    Environment.NewLine +
                    _trace.ToString());

                // Clearing the buffer keeps the next dump from repeating this text.
                _trace.Length = 0;
            }
            catch (System.Exception e)
            {
                _loggerWorker.Trace(
                    TRACENAME + leader +
                    Environment.NewLine +
                    "TP2_GetTrace failed - " + e.Message);
            }            
        }
    }
}
