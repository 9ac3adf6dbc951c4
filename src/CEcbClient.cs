/*
 * Wraps a native CAN interface library in a class that connects to a local communication server,
 * sets up the CAN bus and reads and writes ECU memory with retries. The constructor finds the
 * server through a registry value and connects at once, registering a client name whose id lands
 * in clientID. Most wrappers call one native import, treat a zero byte result as failure and
 * convert DllNotFoundException and EntryPointNotFoundException into ApplicationException with a
 * localized message. Memory accesses derive the device byte from CANid >> 3 and return how many
 * attempts failed before success. lockCommServer leaves the server locked on success, so
 * unlockCommServer must follow.
 */
using System;
using System.Buffers.Binary;
using static ECULogger.strings;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.Win32;

namespace ECULogger
{
    // Exceptions are thrown by functions in case of derived (i.e. higher level) errors
    class CEcbClient
    {
        /// <summary>
        /// Opened under HKEY_LOCAL_MACHINE by the constructor; its FileName value must exist or
        /// construction fails.
        /// </summary>
        const string CommServerRegKey = @"SOFTWARE\ELVENO Technology Srl\ECUCommServer";
        /// <summary>
        /// Loopback address, so ConnectToCommServer only reaches a server on the same machine; used
        /// together with CommServerPort.
        /// </summary>
        const string CommServerIP = "127.0.0.1";
        /// <summary>
        /// Port handed with CommServerIP to ecbObj_openCommunication.
        /// </summary>
        const ushort CommServerPort = 0xD77A;
        /// <summary>
        /// Name registered with the server through ecbObj_GetID when connecting.
        /// </summary>
        const string CommServerClientName = "ECU Logger";
        /// <summary>
        /// Milliseconds that lockCommServer polls ecbObj_IsMyTurn before withdrawing the lock
        /// request and throwing.
        /// </summary>
        const long CommServerTimeOutMs = 3000L;
        /// <summary>
        /// Attempt budgets: reads and writes give up after 10 failed native calls, and the verified
        /// variants allow 20 data mismatches per call. getInterfaceLoggerPermissions also sizes its
        /// 20-byte key buffer from MaxRetriesMemoryAck, so changing that constant changes the
        /// buffer too.
        /// </summary>
        const int MaxRetriesMemoryRead = 10;
        const int MaxRetriesMemoryWrite = 10;
        const int MaxRetriesMemoryAck = 20;

        /// <summary>
        /// Result of getInterfaceLoggerPermissions; ALL_PERMISSIONS equals DATADOWNLOAD_PERMISSION
        /// | CHANGECONFIG_PERMISSION (1 | 2 = 3), so the values combine bitwise even though the
        /// enum carries no Flags attribute.
        /// </summary>
        public enum LoggerAuthorisations_t
        {
            NO_PERMISSIONS = 0x00000000,
            DATADOWNLOAD_PERMISSION = 0x00000001,
            CHANGECONFIG_PERMISSION = 0x00000002,
            ALL_PERMISSIONS = 0x000000003
        }

        #region Link to EcbClientDLL

        // Import DLL functions
        [DllImport("EcbClientDLL.dll")]
        static extern IntPtr ecbObj_getCANBitRateList(ref int OptionCount);

        [DllImport("EcbClientDLL.dll")]
        static extern IntPtr ecbObj_listaServerRemotiAttivi(ref int numServers);

        [DllImport("EcbClientDLL.dll")]
        static extern byte ecbObj_interfaceIsPresent();

        /// <summary>
        /// Called by getInterfaceLoggerPermissions with realRead 1 and a 20-byte array.
        /// </summary>
        [DllImport("EcbClientDLL.dll")]
        static extern byte ecbObj_readHwPermissionKeyWithFlag(ref byte arrayAutorizzazioni, int dimArrayAutorizzazioni, byte realRead);

        [DllImport("EcbClientDLL.dll")]
        static extern byte ecbObj_identificazioneInterfaccia(ref int versioneFW_OUT, ref int numSeriale_OUT, ref int codiceCliente_OUT);

        /// <summary>
        /// Checked first by ConnectToCommServer so an existing connection is reused instead of
        /// opened again.
        /// </summary>
        [DllImport("EcbClientDLL.dll")]
        static extern byte ecbObj_isConnected();

        [DllImport("EcbClientDLL.dll")]
        static extern int ecbObj_getErrorCodeLastOperation(ref int subCode);

        [DllImport("EcbClientDLL.dll")]
        static extern byte ecbObj_openCommunication(string ipAddress, UInt16 port);

        [DllImport("EcbClientDLL.dll")]
        static extern byte ecbObj_closeCommunication();

        /// <summary>
        /// The id is returned through the ref argument, which ConnectToCommServer points at the
        /// clientID field.
        /// </summary>
        [DllImport("EcbClientDLL.dll")]
        static extern Byte ecbObj_GetID(string clientName, ref Int16 client_Id);

        /// <summary>
        /// SetLock, IsMyTurn and SetUnlock form the handshake that lockCommServer and
        /// unlockCommServer drive.
        /// </summary>
        [DllImport("EcbClientDLL.dll")]
        static extern byte ecbObj_SetLock();

        [DllImport("EcbClientDLL.dll")]
        static extern byte ecbObj_SetUnlock();

        [DllImport("EcbClientDLL.dll")]
        static extern byte ecbObj_IsMyTurn();

        [DllImport("EcbClientDLL.dll")]
        static extern byte ecbObj_enableWrenCAN();

        [DllImport("EcbClientDLL.dll")]
        static extern byte ecbObj_disableWrenCAN();

        [DllImport("EcbClientDLL.dll")]
        static extern byte ecbObj_setSpacingTransmissionTime(int spt);

        [DllImport("EcbClientDLL.dll")]
        static extern byte ecbObj_clearBufferInterface();

        /// <summary>
        /// Fallback used by SetStdCANSettings when the WithExtID entry point is missing from the
        /// loaded library.
        /// </summary>
        [DllImport("EcbClientDLL.dll")]
        static extern byte ecbObj_setCANInterfaceParametersOLD(int idCANBase, int idCANMask, int BaudRate, ref byte BaudrateChanged);

        [DllImport("EcbClientDLL.dll")]
        static extern byte ecbObj_setCommIntefaceSettings(int idCANBase, int idCANMask, int BaudRate, ref byte BaudrateChanged,
            byte outBus, ref byte busSet);

        /// <summary>
        /// Shared by SetExtCANSettings (ExtendedIDFlag 1, upper 18 ID bits in extID_18BitsMSB) and
        /// SetStdCANSettings (flag 0, extID 0); both callers pass outBus 0.
        /// </summary>
        [DllImport("EcbClientDLL.dll")]
        static extern byte ecbObj_setCommIntefaceSettingsWithExtID(
            int idCANBase,
            int idCANMask,
            int BaudRate,
            ref byte BaudrateChanged,
            byte outBus, ref byte busSet,
            byte ExtendedIDFlag,
            int extID_18BitsMSB
        );

        /// <summary>
        /// Called by GetStaticTableAddress with protocol version 1 and the last flag true.
        /// </summary>
        [DllImport("EcbClientDLL.dll")]
        static extern byte ecbObj_getStaticTableStartAddress(byte IN_CanId,
            Int16 IN_ProtocolVersion, ref UInt32 OUT_StaticTableStartAddress, bool IN_ELVENOProtocol);

        [DllImport("EcbClientDLL.dll")]
        static extern byte ecbObj_GetRealAddressFromStaticTableIndex(byte IN_CanId, UInt32 IN_StaticTableStartAddress,
            UInt32 IN_StaticTableIndex,
            Int16 IN_ProtocolVersion,
            Int16 IN_ForcedDataInversion,
            ref UInt32 OUT_ABSAddress,
            ref Int16 OUT_DataInv,
            ref Int16 OUT_NBytes);

        [DllImport("EcbClientDLL.dll")]
        static extern byte ecbObj_Set1_8BytesArrayToRealAddress(byte IN_CanId,
            UInt32 IN_ABSAddress,
            ref Byte IN_BytesToWrite,
            Byte IN_NBytes,
            Int16 IN_ProtocolVersion);

        [DllImport("EcbClientDLL.dll")]
        static extern byte ecbObj_Get1_8BytesArrayFromRealAddress(byte IN_CanId,
            UInt32 IN_ABSAddress,
            Int16 IN_NByte,
            Int16 IN_ProtocolVersion,
            bool IN_NBytesReadFlag,
            ref Byte OUT_RetrievedByteArray);

        [DllImport("EcbClientDLL.dll")]
        static extern byte ecbObj_scritturaPacchettoCan(byte idDevice, byte ComandoLunghezza, int dimBuff, ref byte Buff);

        [DllImport("EcbClientDLL.dll")]
        static extern byte ecbObj_writeBufferToCAN(int idCan, byte ExtendedIDFlag, ref byte Buff, int dimBuff, int spacingTransmissionTime);

        /// <summary>
        /// Backs every read in this class; it is handed a reference to the first target array
        /// element together with the byte count.
        /// </summary>
        [DllImport("EcbClientDLL.dll")]
        static extern byte ecbObj_letturaBloccoMemoriaECU(byte idDevice, uint absAddress, int Nbytes, Int16 dimLetturaStandard, ref byte bufferRead);

        [DllImport("EcbClientDLL.dll")]
        static extern byte ecbObj_sendCanPkts(byte idDevice, int dimBuff, ref byte Buff, byte id1);

        /// <summary>
        /// Backs every write in this class; each caller passes protocol version 1.
        /// </summary>
        [DllImport("EcbClientDLL.dll")]
        static extern byte ecbObj_WriteBufferPV1(byte IN_CanId, UInt32 IN_ABSAddress, ref byte IN_BytesToWrite, Int32 IN_NBytes, Int16 IN_ProtocolVersion);

        [DllImport("EcbClientDLL.dll")]
        static extern byte ecbObj_ReadBuffer(byte IN_CanId, UInt32 IN_ABSAddress, UInt32 IN_NBytes, UInt32 IN_NReads, ref byte OUT_BufferRead);

        #endregion Link to EcbClientDLL
        /// <summary>
        /// Filled through the ref argument of ecbObj_GetID during ConnectToCommServer.
        /// </summary>
        short clientID;
        /// <summary>
        /// Raw object returned by RegistryKey.GetValue for FileName; the constructor only tests it
        /// for null to decide whether a server is installed.
        /// </summary>
        public object commServerPath { get; }

        // Constructor
        public CEcbClient() 
        {
            // Construction succeeds only with a connected server: a missing key, a missing
            // FileName value and a failed connection each throw ApplicationException with its own
            // message, so a new instance starts connected.
            RegistryKey subKey = Registry.LocalMachine.OpenSubKey(CommServerRegKey);
            if (subKey != null)
	        {
                commServerPath = subKey.GetValue("FileName");
                // The key is closed on both branches before the connect attempt or the throw.
                if (commServerPath != null)
                {
                    subKey.Close();
                    // ConnectToCommServer returns false only when opening the connection fails;
                    // its own exceptions leave the constructor unchanged.
                    if (!ConnectToCommServer())
                    {
                        throw new ApplicationException(txtErrEcbCommServerConn);
                    }
                }
                else
                {
                    subKey.Close();
                    throw new ApplicationException(txtErrEcbNoCommServ);
                }
	        }
	        else
	        {
		        throw new ApplicationException(txtErrEcbCommServInstall);
	        }
        }


        // connects to CommServer at fixed IP and Port
        public bool ConnectToCommServer()
        {
            // An existing connection returns true straight away without calling GetID again.
            try
            {
                // already connected?
                if (ecbObj_isConnected() != 0)
                {
                    return true;
                }

                // A failed open is reported as false rather than thrown, which lets the
                // constructor pick the message.
                if (ecbObj_openCommunication(CommServerIP, CommServerPort) == 0)
                {
                    // operation failed
                    return false;
                }

                // Registers the client name; a failure here throws even though the connection has
                // already been opened.
                if (ecbObj_GetID(CommServerClientName, ref clientID) == 0)
                {
                    throw new ApplicationException(txtErrEcbClientId + " ECU Logger");
                }
                return true;
            }
            catch (DllNotFoundException d)
            {
                // Library load and entry-point failures become ApplicationException; the same two
                // catches wrap every public method below.
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtNotFound + ": " + d.Message);
            }
            catch (EntryPointNotFoundException p)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtInvVersion + ": " + p.Message);
            }
        }

        // closes communication with Communication Server
        public void DisconnectFromCommServer()
        {
            try
            {
                // Zero from the native close becomes an exception; no connection flag is kept in
                // this class.
                if (ecbObj_closeCommunication() == 0)
                {
                    throw new ApplicationException(txtErrEcbCommServerDiss);
                }
            }
            catch (DllNotFoundException d)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtNotFound + ": " + d.Message);
            }
            catch (EntryPointNotFoundException p)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtInvVersion + ": " + p.Message);
            }
        }

        // checks whether an interface is connected
        public bool IsInterfaceConnected()
        {
            try
            {
                // Unlike most wrappers, a zero result is a normal answer (no interface present)
                // rather than an error.
                return (ecbObj_interfaceIsPresent() == 0) ? false : true;
            }
            catch (DllNotFoundException d)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtNotFound + ": " + d.Message);
            }
            catch (EntryPointNotFoundException p)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtInvVersion + ": " + p.Message);
            }
        }

        // clears the connected interface's CAN command/output buffer
        public void ClearInterfaceBuffers()
        {
            try
            {
                // Zero means the native buffer clear failed.
                if (ecbObj_clearBufferInterface() == 0)
                {
                    throw new ApplicationException(txtErrEcbInterFlush);
                }
            }
            catch (DllNotFoundException d)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtNotFound + ": " + d.Message);
            }
            catch (EntryPointNotFoundException p)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtInvVersion + ": " + p.Message);
            }
        }

        // set a CAN bus bit rate in bits/sec (e.g. 500000), CAN ID and CAN filter mask for 29-bit IDs
        public void SetExtCANSettings(int CANid, int CANFilterMask, int CANBitRate)
        {
            byte baudrateChanged = 0, bus = 0;
            try
            {
                // The 29-bit identifier is split for the native call: CANid & 0x7ff gives the low
                // 11 bits and (CANid >> 11) & 0x3ffff the upper 18, with ExtendedIDFlag 1.
                // Example: 0x18DAF110 gives 0x110 and 0x31B5E, and (0x31B5E << 11) | 0x110
                // rebuilds 0x18DAF110. The filter mask is XORed with 0x1fffffff, inverting its 29
                // bits, so 0x1FFFFF00 is passed as 0x000000FF.
                if (ecbObj_setCommIntefaceSettingsWithExtID(CANid & 0x07ff, CANFilterMask ^ 0x1fffffff, CANBitRate, ref baudrateChanged,
                    0, ref bus, 1, CANid >> 11 & 0x3ffff) == 0)
                {
                    // The message shows the ID cut to 29 bits and the same inverted mask that was
                    // handed over.
                    throw new ApplicationException(
                    txtErrEcbCANExtSettings + string.Format(" CANID<0x{0:x8}>, MASK<0x{1:x8}>, bitrate<{2}bit/sec>",
                    CANid & 0x1fffffff, CANFilterMask ^ 0x1fffffff, CANBitRate));
                }
            }
            catch (DllNotFoundException d)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtNotFound + ": " + d.Message);
            }
            catch (EntryPointNotFoundException p)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtInvVersion + ": " + p.Message);
            }
        }

        // set a CAN bus bit rate in bits/sec (e.g. 500000), CAN ID and CAN filter mask for 11-bit IDs
        public void SetStdCANSettings(int CANid, int CANFilterMask, int CANBitRate)
        {
            byte baudrateChanged = 0;
            byte bus = 0;
            try
            {
                // try to use new API interface first
                try
                {
                    // The newer entry point is tried first with ExtendedIDFlag 0 and no extended
                    // bits; the ID keeps 11 bits and the mask is inverted over 11 bits, e.g. CANid
                    // 0x7E8 and mask 0x7F0 are passed as 0x7E8 and 0x00F.
                    if (ecbObj_setCommIntefaceSettingsWithExtID(CANid & 0x07ff, CANFilterMask ^ 0x07ff, CANBitRate, ref baudrateChanged,
                    0, ref bus, 0, 0) == 0)
                    {
                        // A zero result throws instead of falling back; only a missing entry point
                        // selects the old call.
                        throw new ApplicationException(
                        txtErrEcbCANstdNewSettings + string.Format(" CANID<0x{0:x3}>, MASK<0x{1:x3}>, bitrate<{2}bit/sec>",
                        CANid & 0x07ff, CANFilterMask ^ 0x07ff, CANBitRate));
                    }
                }
                catch (EntryPointNotFoundException)
                {
                    // Write CAN interface parameters
                    if (ecbObj_setCANInterfaceParametersOLD(CANid & 0x07ff, CANFilterMask ^ 0x07ff, CANBitRate, ref baudrateChanged) == 0)
                        {
                        // Reached only after the new entry point was missing; if the old one is
                        // missing too, its EntryPointNotFoundException leaves this inner catch and
                        // the outer handler converts it.
                        throw new ApplicationException(
                            txtErrEcbCANstdOldSettings + string.Format(" CANID<0x{0:x3}>, MASK<0x{1:x3}>, bitrate<{2}bit/sec>",
                            CANid & 0x07ff, CANFilterMask ^ 0x07ff, CANBitRate));
                    }
                }
            }

            catch (DllNotFoundException d)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtNotFound + ": " + d.Message);
            }
            catch (EntryPointNotFoundException p)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtInvVersion + ": " + p.Message);
            }
        }


        // get start address of static 6-byte table in ECU memory
        public (uint tableaddress, int num) GetStaticTableAddress(int CANid)
        {
            // The device byte is CANid >> 3 cut to a byte, e.g. CANid 0x7E0 gives 0xFC; every
            // memory access below derives it the same way.
            var failcount = MaxRetriesMemoryRead;
            uint tblstartaddress = 0xffffffff; 
            try
            {
                for (; failcount > 0; failcount--)
                {
                    // Success returns the address with the count of failed attempts before it, 0
                    // on the first try and at most 9; ten zero results fall through to the throw.
                    if (ecbObj_getStaticTableStartAddress((byte)(CANid >> 3), 1, ref tblstartaddress, true) != 0)
                        return (tblstartaddress, MaxRetriesMemoryRead - failcount);
                }
                throw new ApplicationException(txtErrEcbStaticTblStart + " (" + MaxRetriesMemoryRead + " " + txtRetries + ")");
            }
            catch (DllNotFoundException d)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtNotFound + ": " + d.Message);
            }
            catch (EntryPointNotFoundException p)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtInvVersion + ": " + p.Message);
            }
        }

        // get channel info from static 6-byte table in ECU memory
        public (uint address, byte dtype, int num) GetStaticTableChannelInfo(int CANid, uint tableaddr, uint chIndex, bool bigEndian)
        {
            var failcount = MaxRetriesMemoryRead;
            // Each table entry is 6 bytes: bytes 0-3 form the returned address in the requested
            // byte order and byte 4 the data type; byte 5 is read but not returned.
            byte[] ret = new byte[6];

            try
            {
                for (; failcount > 0; failcount--)
                {
                    // The entry sits at tableaddr + chIndex * 6 in unchecked uint arithmetic, e.g.
                    // table 0x1000 and channel 3 give 0x1012.
                    if (ecbObj_letturaBloccoMemoriaECU((byte)(CANid>>3), tableaddr + (chIndex * 6), 6, -1, ref ret[0]) != 0)
                    {
                        // bigEndian picks how the four bytes combine: bytes 12 34 56 78 give
                        // 0x12345678 big-endian or 0x78563412 little-endian.
                        var addr = bigEndian ? BinaryPrimitives.ReadUInt32BigEndian(ret.AsSpan(0, 4)) : BinaryPrimitives.ReadUInt32LittleEndian(ret.AsSpan(0, 4));
                        var dt = ret[4];
                        return (addr, dt, MaxRetriesMemoryRead - failcount);
                    }
                }
                throw new ApplicationException(txtErrEcbStaticTblInfoEntry + " " + chIndex + " " + txtErrEcbStaticTblInfo + " (" +
                    txtStartAddress + " 0x" + string.Format("{0:x8}",tableaddr) + ") (" + MaxRetriesMemoryRead + " " + txtRetries + ")");
            }
            catch (DllNotFoundException d)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtNotFound + ": " + d.Message);
            }
            catch (EntryPointNotFoundException p)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtInvVersion + ": " + p.Message);
            }
        }


        // Lock/ unlock communication server
        public void lockCommServer()
        {
            Stopwatch stopWatch = new Stopwatch();
            try
            {
                // A successful SetLock is not enough on its own: the method then polls IsMyTurn
                // until it reports non-zero or CommServerTimeOutMs elapses. Returning normally
                // leaves the lock held, so the caller must call unlockCommServer afterwards.
                if (ecbObj_SetLock() != 0)
                {
                    stopWatch.Start();

                    // The loop polls without sleeping, so the calling thread stays busy for up to
                    // the full timeout.
                    while (stopWatch.ElapsedMilliseconds < CommServerTimeOutMs)
                    {
                        if (ecbObj_IsMyTurn() != 0)
                        {
                            return;
                        }
                    }
                    // On timeout the lock request is withdrawn first, with its result ignored, and
                    // only then is the error raised.
                    stopWatch.Stop();

                    // unlock CommServer
                    ecbObj_SetUnlock();
                    throw new ApplicationException(txtErrEcbLockCommServerTimeout + ": " + CommServerTimeOutMs + " sec");
                }
                else
                {
                    // A zero from SetLock fails at once, without any polling.
                    throw new ApplicationException(txtErrEcbLockCommServer);
                }
            }
            catch (DllNotFoundException d)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtNotFound + ": " + d.Message);
            }
            catch (EntryPointNotFoundException p)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtInvVersion + ": " + p.Message);
            }
        }

        /// <summary>
        /// Pairs with lockCommServer; a zero result from the native unlock is raised as an
        /// exception instead of being ignored.
        /// </summary>
        public void unlockCommServer()
        {
            try
            {
                if (ecbObj_SetUnlock() != 0)
                {
                    return;
                }
                else
                {
                    throw new ApplicationException(txtErrEcbUnlockCommServer);
                }
            }
            catch (DllNotFoundException d)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtNotFound + ": " + d.Message);
            }
            catch (EntryPointNotFoundException p)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtInvVersion + ": " + p.Message);
            }
        }

        // read portion from ECU's memory
        public int readECUMemory(int CANid, ref byte[] buffer, int index, uint memaddr, int length)
        {
            // Reads length bytes from ECU address memaddr + index into buffer from buffer[index]
            // on, so array position and ECU offset stay aligned: element 0x40 maps to memaddr +
            // 0x40. An index outside the array throws IndexOutOfRangeException at buffer[index]
            // before the native read takes place.
            var failcount = MaxRetriesMemoryRead;
            string hexdumpln;

            try
            {
                for (; failcount > 0; failcount--)
                {
                    // The fourth argument is 0 here and in the other block reads, -1 in the
                    // fixed-size reads.
                    if (ecbObj_letturaBloccoMemoriaECU((byte)(CANid>>3), (uint)(memaddr + index), length, 0, ref buffer[index]) != 0)
                    {
                        hexdumpln = string.Format("{0:x8}:", memaddr + index);
                        for (int i = 0; i < length; ++i)
                        {
                            hexdumpln += string.Format(" {0:x2}", buffer[i]);
                        }
                        return MaxRetriesMemoryRead - failcount;    // number of retries the read passed 
                    }
                }
                // The message reports length + index as bytes reached out of buffer.Length, e.g.
                // index 64 and length 32 in a 256-byte array give 96/256.
                throw new ApplicationException(txtErrEcbReadBlk + " " + (length+index) + "/" + buffer.Length + " bytes "
                    + txtErrEcbReadMem + " 0x" + string.Format("{0:x8}", memaddr) + " (" + MaxRetriesMemoryRead + " " + txtRetries + ")");
            }
            catch (DllNotFoundException d)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtNotFound + ": " + d.Message);
            }
            catch (EntryPointNotFoundException p)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtInvVersion + ": " + p.Message);
            }
        }

        // read portion from ECU's memory and check overlap if more data are available
        public (int failReads, int failAcks) readECUMemoryAck(int CANid, ref byte[] buffer, int index, uint memaddr, int length, int overlap, bool reversed)
        {
            // Two budgets work together: failcount counts consecutive failed native reads and is
            // reset to 10 after each successful read, while failack counts overlap mismatches over
            // the whole call and is never reset, so at most 20 mismatches are tolerated.
            var failcount = MaxRetriesMemoryRead;
            var failack = MaxRetriesMemoryAck;
            // tmp takes the raw block so buffer is changed only after the overlap check passes;
            // length must be at least 1 because tmp[0] is passed by reference.
            byte[] tmp = new byte[length];
            try
            {
                while (failcount > 0)
                {
                    if (ecbObj_letturaBloccoMemoriaECU((byte)(CANid>>3), (uint)(memaddr + index), length, 0, ref tmp[0]) != 0)
                    {
                        var hexdumpln = string.Format("{0:x8}:", memaddr + index);
                        for (int i = 0; i < length; ++i)
                        {
                            hexdumpln += string.Format(" {0:x2}", tmp[i]);
                        }

                        // compare overlap
                        int ii;
                        // The overlap is the part of the block that buffer already holds. Forward,
                        // the first overlap bytes are compared; reversed, the last. Example:
                        // length 8 and overlap 2 compare tmp[0..1] with buffer[index..index+1]
                        // forward, or tmp[6..7] with buffer[index+6..index+7] reversed. Overlap 0
                        // compares nothing and counts as a match.
                        for (ii = reversed ? length - overlap : 0; ii < (reversed ? length : overlap); ii++)
                        {
                            if (buffer[index + ii] != tmp[ii]) break;
                        }
                        // no match
                        if (ii < (reversed ? length : overlap))
                        {
                            // A mismatch spends one ack attempt and the same block is read again;
                            // nothing is copied into buffer.
                            failack--;
                            if (failack == 0)
                            {
                                throw new ApplicationException(
                                    txtErrEcbVerifyBlk + " " + (reversed?buffer.Length-length-index:length + index) + "/" + buffer.Length + " bytes "
                                    + txtErrEcbReadMem + " 0x" + string.Format("{0:x8}", memaddr) +
                                    ((failcount < MaxRetriesMemoryRead) ? " (" + (MaxRetriesMemoryRead - failcount) + " " + txtRetries + ") " : "") +
                                    " (" + MaxRetriesMemoryAck + " ack " + txtRetries + ")");
                            }
                            // no match, but ack count is ok
                        }
                        else
                        {
                            // copy received data to buffer
                            for(int i=(reversed?0:overlap); i < (reversed?length-overlap:length); i++)
                            {
                                // Only the part outside the overlap is copied: with length 8 and
                                // overlap 2 that is tmp[2..7] forward or tmp[0..5] reversed, so
                                // bytes already in buffer are not overwritten.
                                buffer[index + i] = tmp[i];
                            }
                            // failReads counts only the failed reads since the last successful
                            // one, because of the reset below.
                            return (MaxRetriesMemoryRead - failcount, (MaxRetriesMemoryAck - failack));    // number of read and ack retries the read passed 
                        }
                        // Reached only after a mismatch; the loop ends on a match, on the 20th
                        // mismatch, or after 10 failed reads in a row.
                        failcount = MaxRetriesMemoryRead;
                    }
                    else
                    {
                        failcount--;
                    }
                }
                // Thrown after 10 consecutive failed reads; the byte figure is buffer.Length -
                // length - index when reversed and length + index otherwise.
                throw new ApplicationException(txtErrEcbReadBlk + " " + (reversed ? buffer.Length - length - index : length + index) + "/" + buffer.Length + " bytes "
                    + txtErrEcbReadMem + " 0x" + string.Format("{0:x8}", memaddr) + " (" + MaxRetriesMemoryRead + " " + txtRetries + ")");
            }
            catch (DllNotFoundException d)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtNotFound + ": " + d.Message);
            }
            catch (EntryPointNotFoundException p)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtInvVersion + ": " + p.Message);
            }
        }

        // read uint from ECU's memory
        public (uint val, int num) readUINTFromECU(int CANid, uint memaddr, bool bigEndian)
        {
            // Reads exactly four bytes at memaddr into a fresh array and decodes them in the
            // chosen byte order; the tuple adds the number of failed attempts before success, 0 to
            // 9.
            var failcount = MaxRetriesMemoryRead;
            byte[] buffer = new byte[4];
            try
            {
                for (; failcount>0; failcount--)
                {
                    if (ecbObj_letturaBloccoMemoriaECU((byte)(CANid >> 3), memaddr, sizeof(uint), -1, ref buffer[0]) != 0)
                        {
                        uint val;
                        if (bigEndian)
                        {
                            // Bytes 00 00 01 2C decode to 300 big-endian, while the same bytes
                            // read little-endian give 0x2C010000.
                            val = BinaryPrimitives.ReadUInt32BigEndian(buffer.AsSpan(0, 4));
                        }
                        else
                        {
                            val = BinaryPrimitives.ReadUInt32LittleEndian(buffer.AsSpan(0, 4));
                        }
                        return (val, MaxRetriesMemoryRead - failcount);    // number of retries the read passed
                    }
                }
                throw new ApplicationException(txtErrEcbReadUint + " 0x"+string.Format("{0:x8}", memaddr)+ " (" + MaxRetriesMemoryRead + " " + txtRetries + ")");
            }
            catch (DllNotFoundException d)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtNotFound + ": " + d.Message);
            }
            catch (EntryPointNotFoundException p)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtInvVersion + ": " + p.Message);
            }
        }

        // read short from ECU's memory
        public (short val, int num) readSHORTFromECU(int CANid, uint memaddr, bool bigEndian)
        {
            // Same retry pattern as readUINTFromECU for two bytes decoded as signed: bytes FF FE
            // give -2 big-endian and -257 little-endian.
            var failcount = MaxRetriesMemoryRead;
            byte[] buffer = new byte[2];
            try
            {
                for (; failcount > 0; failcount--)
                {
                    if (ecbObj_letturaBloccoMemoriaECU((byte)(CANid >> 3), memaddr, sizeof(short), -1, ref buffer[0]) != 0)
                    {
                        short val;
                        if (bigEndian)
                        {
                            val = BinaryPrimitives.ReadInt16BigEndian(buffer.AsSpan(0, 2));
                        }
                        else
                        {
                            val = BinaryPrimitives.ReadInt16LittleEndian(buffer.AsSpan(0, 2));
                        }
                        return (val, MaxRetriesMemoryRead - failcount);    // number of retries the read passed
                    }
                }
                throw new ApplicationException(txtErrEcbReadShort + " 0x" + string.Format("{0:x8}", memaddr) + " ("+MaxRetriesMemoryRead+" "+txtRetries+")");
            }
            catch (DllNotFoundException d)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtNotFound + ": " + d.Message);
            }
            catch (EntryPointNotFoundException p)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtInvVersion + ": " + p.Message);
            }
        }

        // read ushort from ECU's memory
        public (ushort val, int num) readUSHORTFromECU(int CANid, uint memaddr, bool bigEndian)
        {
            // Unsigned counterpart of readSHORTFromECU: bytes FF FE give 65534 big-endian and
            // 65279 little-endian.
            var failcount = MaxRetriesMemoryRead;
            byte[] buffer = new byte[2];
            try
            {
                for (; failcount > 0; failcount--)
                {
                    if (ecbObj_letturaBloccoMemoriaECU((byte)(CANid >> 3), memaddr, sizeof(ushort), -1, ref buffer[0]) != 0)
                    {
                        ushort val;
                        if (bigEndian)
                        {
                            val = BinaryPrimitives.ReadUInt16BigEndian(buffer.AsSpan(0, 2));
                        }
                        else
                        {
                            val = BinaryPrimitives.ReadUInt16LittleEndian(buffer.AsSpan(0, 2));
                        }
                        return (val, MaxRetriesMemoryRead - failcount);    // number of retries the read passed
                    }
                }
                throw new ApplicationException(txtErrEcbReadUshort + " 0x" + string.Format("{0:x8}", memaddr) + " (" + MaxRetriesMemoryRead + " " + txtRetries + ")");
            }
            catch (DllNotFoundException d)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtNotFound + ": " + d.Message);
            }
            catch (EntryPointNotFoundException p)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtInvVersion + ": " + p.Message);
            }
        }

        // read byte (unsigned) from ECU's memory
        public (byte val, int num) readBYTEFromECU(int CANid, uint memaddr)
        {
            // A single byte needs no byte-order choice, so this method takes no bigEndian
            // parameter.
            var failcount = MaxRetriesMemoryRead;
            byte[] buffer = new byte[1];
            try
            {
                for (; failcount > 0; failcount--)
                {
                    if (ecbObj_letturaBloccoMemoriaECU((byte)(CANid>>3), memaddr, 1, -1, ref buffer[0]) != 0)
                    {
                        return (buffer[0], MaxRetriesMemoryRead - failcount);    // number of retries the read passed
                    }
                }
                throw new ApplicationException(txtErrEcbReadByte + " 0x" + string.Format("{0:x8}", memaddr) + " (" + MaxRetriesMemoryRead + " " + txtRetries + ")");
            }
            catch (DllNotFoundException d)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtNotFound + ": " + d.Message);
            }
            catch (EntryPointNotFoundException p)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtInvVersion + ": " + p.Message);
            }
        }

        // read byte (signed) from ECU's memory
        public (sbyte val, int num) readSBYTEFromECU(int CANid, uint memaddr)
        {
            var failcount = MaxRetriesMemoryRead;
            byte[] buffer = new byte[1];
            try
            {
                for (; failcount > 0; failcount--)
                {
                    if (ecbObj_letturaBloccoMemoriaECU((byte)(CANid>>3), memaddr, 1, -1, ref buffer[0]) != 0)
                    {
                        // The cast keeps the bit pattern, so 0xFF becomes -1 and 0x80 becomes
                        // -128.
                        return ((sbyte)buffer[0], MaxRetriesMemoryRead - failcount);    // number of retries the read passed
                    }
                }
                throw new ApplicationException(txtErrEcbReadSbyte + " 0x" + string.Format("{0:x8}", memaddr) + " (" + MaxRetriesMemoryRead + " " + txtRetries + ")");
            }
            catch (DllNotFoundException d)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtNotFound + ": " + d.Message);
            }
            catch (EntryPointNotFoundException p)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtInvVersion + ": " + p.Message);
            }
        }


        // read logger permissions
        public LoggerAuthorisations_t getInterfaceLoggerPermissions()
        {
            // The native call fills a 20-byte array whose size comes from MaxRetriesMemoryAck;
            // only byte 0x0d is examined afterwards.
            byte[] authorisations = new byte[MaxRetriesMemoryAck];
            try
            {
                if (ecbObj_readHwPermissionKeyWithFlag(ref authorisations[0], MaxRetriesMemoryAck, 1) != 0)
                {
                    // Byte 0x0d is tested in order: bits 0x01 and 0x02 together, or bit 0x80
                    // whatever the others, give ALL_PERMISSIONS; then 0x01 gives download, then
                    // 0x02 gives config change; anything else gives none. Examples: 0x03 and 0x80
                    // give ALL, 0x01 gives DATADOWNLOAD, 0x06 gives CHANGECONFIG, 0x04 gives
                    // NO_PERMISSIONS.
                    if (((authorisations[0x0d] & 0x01) != 0 && (authorisations[0x0d] & 0x02) != 0) || (authorisations[0x0d] & 0x80) != 0)
                    {
                        // authorised for download and SW reprogramming
                        return LoggerAuthorisations_t.ALL_PERMISSIONS;
                    }
                    else if ((authorisations[0x0d] & 0x01) != 0)
                    {
                        // download of Telemetric data from ECU is authorised
                        return LoggerAuthorisations_t.DATADOWNLOAD_PERMISSION;
                    }
                    else if ((authorisations[0x0d] & 0x02) != 0)
                    {
                        // change logger settings is authorised
                        return LoggerAuthorisations_t.CHANGECONFIG_PERMISSION;
                    }
                    else
                    {
                        // no authorisation for logger accessories are found
                        return LoggerAuthorisations_t.NO_PERMISSIONS;
                    }
                }
                else
                {
                    // A zero from the native read is an error, not a report of no permissions.
                    throw new ApplicationException(txtErrEcbIntPermission);
                }
            }
            catch (DllNotFoundException d)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtNotFound + ": " + d.Message);
            }
            catch (EntryPointNotFoundException p)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtInvVersion + ": " + p.Message);
            }
        }

        // write portion to ECU's memory
        public int writeECUMemory(int CANid, ref byte[] buffer, int index, uint memaddr, int length)
        {
            // Counterpart of readECUMemory: writes buffer[index..index+length) to memaddr + index
            // and returns how many attempts failed before success. No read-back is done here;
            // writeECUMemoryAck adds that.
            int failcount = MaxRetriesMemoryWrite;

            try
            {
                for (; failcount > 0; failcount--)
                {
                    if (ecbObj_WriteBufferPV1((byte)(CANid >> 3), (uint)(memaddr + index), ref buffer[index], length, 1) != 0)
                    {
                        return MaxRetriesMemoryRead - failcount;    // number of retries the write passed 
                    }
                }
                // Thrown once all 10 write calls returned zero; the byte figure is length + index
                // out of buffer.Length.
                throw new ApplicationException(txtErrEcbWriteBlk + " " + (length + index) + "/" + buffer.Length + " bytes "
                    + txtErrEcbWriteMem + " 0x" + string.Format("{0:x8}", memaddr) + " (" + MaxRetriesMemoryRead + " " + txtRetries + ")");
            }
            catch (DllNotFoundException d)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtNotFound + ": " + d.Message);
            }
            catch (EntryPointNotFoundException p)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtInvVersion + ": " + p.Message);
            }
        }

        // write portion to ECU's memory and verify it by reading it back
        public (int failWrites, int failReads, int failAcks) writeECUMemoryAck(int CANid, ref byte[] buffer, int index, uint memaddr, int length)
        {
            // Three budgets: failcount limits failed writes, failread limits consecutive failed
            // read-backs and is reset after each completed read, and failack limits mismatching
            // read-backs over the whole call.
            var failcount = MaxRetriesMemoryWrite;
            var failread = MaxRetriesMemoryRead;
            int failack = MaxRetriesMemoryAck;
            byte[] tmp = new byte[length];

            try
            {
                for (; failcount > 0; failcount--)
                {
                    // Once a write is accepted the method does not write again: every path inside
                    // returns or throws, so mismatches only lead to further reads of the same
                    // block.
                    if (ecbObj_WriteBufferPV1((byte)(CANid >> 3), (uint)(memaddr + index), ref buffer[index], length, 1) != 0)
                    {
                        while (failread > 0)
                        {
                            // Reads the same range back into tmp; length must be at least 1
                            // because tmp[0] is passed by reference.
                            if (ecbObj_letturaBloccoMemoriaECU((byte)(CANid >> 3), (uint)(memaddr + index), length, 0, ref tmp[0]) != 0)
                            {
                                int i;
                                // compare data
                                for (i = 0; i < length; i++)
                                {
                                    if (buffer[index + i] != tmp[i]) break;
                                }

                                // not matching
                                if (i < length)
                                {
                                    // A mismatch costs one ack attempt; with the failread reset
                                    // below, read failures are counted per read-back rather than
                                    // in total.
                                    failack--;
                                    if (failack == 0)
                                    {
                                        // Each bracketed counter is added to the message only when
                                        // it moved from its starting value.
                                        throw new ApplicationException(
                                            txtErrEcbVerifyBlk + " " + (length + index) + "/" + buffer.Length + " bytes "
                                            + txtErrEcbReadMem + " 0x" + string.Format("{0:x8}", memaddr) +
                                            ((failcount < MaxRetriesMemoryWrite) ? " (" + (MaxRetriesMemoryWrite - failcount) + " " + txtRetries + ") " : "") +
                                            ((failread < MaxRetriesMemoryRead) ? " (" + (MaxRetriesMemoryRead - failread) + " " + txtReadBack + " " + txtRetries + ") " : "") +
                                            ((failack < MaxRetriesMemoryAck) ? " (" + (MaxRetriesMemoryAck - failack) + " ack " + txtRetries + ") " : "")
                                            );
                                    }
                                }
                                else
                                {
                                    return (MaxRetriesMemoryRead - failcount, MaxRetriesMemoryRead - failread, MaxRetriesMemoryAck - failack);    // number of retries the write passed 
                                }
                                failread = MaxRetriesMemoryRead;
                            }
                            else
                            {
                                failread--;
                            }
                        }

                        // Reached when 10 read-backs in a row fail after a successful write.
                        throw new ApplicationException(
                            txtErrEcbReadBlk + " " + (length + index) + "/" + buffer.Length + " bytes "
                            + txtErrEcbReadMem + " 0x" + string.Format("{0:x8}", memaddr) +
                            ((failcount < MaxRetriesMemoryWrite) ? " (" + (MaxRetriesMemoryWrite - failcount) + " " + txtRetries + ") " : "") +
                            ((failread < MaxRetriesMemoryRead) ? " (" + (MaxRetriesMemoryRead - failread) + " " + txtReadBack + " " + txtRetries + ") " : "") +
                            ((failack < MaxRetriesMemoryAck) ? " (" + (MaxRetriesMemoryAck - failack) + " ack " + txtRetries + ") " : "")
                            );
                    }
                }
                // Reached when all 10 write calls return zero; the read and ack counters are still
                // untouched here, so only the write bracket appears.
                throw new ApplicationException(
                        txtErrEcbWriteBlk + " " + (length + index) + "/" + buffer.Length + " bytes "
                        + txtErrEcbWriteMem + " 0x" + string.Format("{0:x8}", memaddr) +
                        ((failcount < MaxRetriesMemoryWrite) ? " (" + (MaxRetriesMemoryWrite - failcount) + " " + txtRetries + ") " : "") +
                        ((failread < MaxRetriesMemoryRead) ? " (" + (MaxRetriesMemoryRead - failread) + " " + txtReadBack + " " + txtRetries + ") " : "") +
                        ((failack < MaxRetriesMemoryAck) ? " (" + (MaxRetriesMemoryAck - failack) + " ack " + txtRetries + ") " : "")
                        );
            }
            catch (DllNotFoundException d)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtNotFound + ": " + d.Message);
            }
            catch (EntryPointNotFoundException p)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtInvVersion + ": " + p.Message);
            }
        }

        // write unsigned integer to ECU's memory
        public int writeUINTToECU(int CANid, uint memaddr, bool bigEndian, uint value)
        {
            // The value is encoded before the try block, so every attempt sends the same bytes:
            // 0x12345678 goes out as 12 34 56 78 big-endian or 78 56 34 12 little-endian.
            int failcount = MaxRetriesMemoryWrite;
            byte[] buffer = new byte[4];

            if (bigEndian)
            {
                BinaryPrimitives.WriteUInt32BigEndian(buffer, value);
            }
            else
            {
                BinaryPrimitives.WriteUInt32LittleEndian(buffer, value);
            }

            try
            {
                for (; failcount>0; failcount--)
                {
                    // Retries the same four bytes up to 10 times and returns how many attempts
                    // failed first; nothing is read back.
                    if (ecbObj_WriteBufferPV1((byte)(CANid >> 3), memaddr, ref buffer[0], buffer.Length, 1) != 0)
                    {
                        return MaxRetriesMemoryRead - failcount;    // number of retries the write passed 
                    }
                }
                throw new ApplicationException(txtErrEcbWriteUint + " " + value + " " + txtErrEcbWriteMem+" 0x"+string.Format("{0:x8}",memaddr)
                    + " (" + MaxRetriesMemoryRead + " " + txtRetries + ")");
            }
            catch (DllNotFoundException d)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtNotFound + ": " + d.Message);
            }
            catch (EntryPointNotFoundException p)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtInvVersion + ": " + p.Message);
            }
        }

        // write signed short to ECU's memory
        public int writeSHORTToECU(int CANid, uint memaddr, bool bigEndian, short value)
        {
            // Two-byte signed encoding: -2 is sent as FF FE big-endian or FE FF little-endian.
            int failcount = MaxRetriesMemoryWrite;
            byte[] buffer = new byte[2];

            if (bigEndian)
            {
                BinaryPrimitives.WriteInt16BigEndian(buffer, value);
            }
            else
            {
                BinaryPrimitives.WriteInt16LittleEndian(buffer, value);
            }

            try
            {
                for (; failcount > 0; failcount--)
                {
                    if (ecbObj_WriteBufferPV1((byte)(CANid >> 3), memaddr, ref buffer[0], buffer.Length, 1) != 0)
                    {
                        return MaxRetriesMemoryRead - failcount;    // number of retries the write passed 
                    }
                }
                throw new ApplicationException(txtErrEcbWriteShort + " " + value + " " + txtErrEcbWriteMem+" 0x" + string.Format("{0:x8}", memaddr)
                    + " (" + MaxRetriesMemoryRead + " " + txtRetries + ")");
            }
            catch (DllNotFoundException d)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtNotFound + ": " + d.Message);
            }
            catch (EntryPointNotFoundException p)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtInvVersion + ": " + p.Message);
            }
        }

        // write 1 byte (char) to ECU's memory
        public int writeBYTEToECU(int CANid, uint memaddr, byte value)
        {
            // A one-element array lets the byte go through the same array-based write call as the
            // wider values.
            int failcount = MaxRetriesMemoryWrite;
            byte[] buffer = new byte[1];
            buffer[0] = value;

            try
            {
                for (; failcount > 0; failcount--)
                {
                    if (ecbObj_WriteBufferPV1((byte)(CANid >> 3), memaddr, ref buffer[0], buffer.Length, 1) != 0)
                    {
                        return MaxRetriesMemoryRead - failcount;    // number of retries the write passed 
                    }
                }
                throw new ApplicationException(txtErrEcbWriteByte + " " + value + " " + txtErrEcbWriteMem+" 0x" + string.Format("{0:x8}", memaddr)
                    + " (" + MaxRetriesMemoryRead + " " + txtRetries + ")");
            }
            catch (DllNotFoundException d)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtNotFound + ": " + d.Message);
            }
            catch (EntryPointNotFoundException p)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtInvVersion + ": " + p.Message);
            }
        }


        // set CAN transmission inter-message delay (in msec x 1000)
        public void SetCANTransmissionInterval(int interval)
        {
            try
            {
                // The interval is multiplied by 1000 before the native call, e.g. 5 becomes 5000;
                // the multiplication is unchecked, so values above 2147483 wrap around.
                if (ecbObj_setSpacingTransmissionTime(interval * 1000) == 0)
                {
                    // The message shows the interval as the caller passed it, before the
                    // multiplication.
                    throw new ApplicationException(txtErrEcbCANTrans + " " + interval + " msec");
                }
            }
            catch (DllNotFoundException d)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtNotFound + ": " + d.Message);
            }
            catch (EntryPointNotFoundException p)
            {
                throw new ApplicationException(txtLibrary + " EcbClientDLL.dll " + txtInvVersion + ": " + p.Message);
            }
        }
    }
}
