/*
 * Declares a COM dispatch interface for status, message, server-time and recovery callbacks, plus
 * .NET delegate types for the same four notifications.
 */
using System;
using System.Runtime.InteropServices;

namespace Intelligence
{
    /// <summary>
    /// Dispatch-only, so COM clients reach members through the fixed Guid and the DispId numbers,
    /// not vtable order.
    /// </summary>
    [ComVisible(true)]
    [Guid("CB09C637-29F7-4093-B7DB-533636F92766")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IQuoteComEvent
    {
        /// <summary>
        /// Late-bound callers invoke by these ids 0 to 3, so renumbering breaks them.
        /// </summary>
        [DispId(0)]
        void OnGetStatus(int status, string ReturnData);

        [DispId(1)]
        void OnRcvMessage(int FunctionID, string ReturnData);

        [DispId(2)]
        void OnRcvServerTime(DateTime serverTime, int ConnQuality);

        [DispId(3)]
        void OnRecoverStatus(string Topic, int status, uint RecoverCount);
    }

    public delegate void OnPQGetStatus_EventHandler(int status, string ReturnData);
    public delegate void OnPQRcvMessage_EventHandler(int FunctionID, string ReturnData);
    public delegate void OnPQRcvServerTime_EventHandler(DateTime serverTime);
    public delegate void OnPQRecover_EvenHandler(string Topic, int status, uint RecoverCount);

}
