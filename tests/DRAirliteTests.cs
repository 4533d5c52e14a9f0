/*
 * Tests the remote-control wrapper through a live handle on localhost ports 5001 and 5002. xUnit
 * builds a new instance per test, so each test gets its own handle and a callback that records
 * every CALLBACKDATA and user pointer it receives. Dispose closes that handle. Tests issue a call,
 * then check the newest recorded callback's ID and type and decode its Data through Last<T>.
 * Remote commands arrive as EVENT and Request answers as REPLY. Refused calls return -1 and leave
 * a reason readable through GetLastError.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Xunit;
using static VelriFen.RemoteControl.DRAirlite;

namespace VelriFen.RemoteControl.Tests
{
    public class DRAirliteTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the handle exists by the time the
        /// callback is registered.
        /// </summary>
        readonly IntPtr _handle = DRAirlite.Open("localhost", 5001, 5002);
        readonly List<CALLBACKDATA> _received = new List<CALLBACKDATA>();
        readonly List<IntPtr> _users = new List<IntPtr>();
        /// <summary>
        /// Stored in a field so the delegate stays reachable for as long as the handle can call it.
        /// </summary>
        readonly AIRLITE_CB _callback;

        public DRAirliteTests()
        {
            // Tests read both lists right after each call, so they rely on the callback having run
            // before the call returns.
            _callback = delegate(CALLBACKDATA cbd, IntPtr user) { _received.Add(cbd); _users.Add(user); };
            // The user pointer 42 is checked later to prove it is passed back unchanged.
            Assert.Equal(0, DRAirlite.RegisterCallback(_handle, _callback, new IntPtr(42)));
        }

        public void Dispose()
        {
            DRAirlite.Close(_handle);
        }

        // The stand-in's blocks stay as they are until the next call, so Data is decoded here.
        T Last<T>(CallbackID id, CallbackType type)
        {
            // With nothing received this index is -1 and throws, so Last must only follow a call
            // that produced a callback.
            CALLBACKDATA last = _received[_received.Count - 1];
            Assert.Equal(id, last.ID);
            Assert.Equal(type, last.Type);
            // A zero Data gives default(T), which is null for object, as the LED replies expect.
            return last.Data == IntPtr.Zero ? default(T) : (T)Marshal.PtrToStructure(last.Data, typeof(T));
        }

        [Fact]
        public void OpensAndClosesAndRefusesAnEmptyHost()
        {
            IntPtr handle = DRAirlite.Open("127.0.0.1", 5003, 5004);
            Assert.NotEqual(IntPtr.Zero, handle);
            Assert.Equal(0, DRAirlite.Close(handle));

            // An empty host yields no handle, so its reason is stored under IntPtr.Zero.
            Assert.Equal(IntPtr.Zero, DRAirlite.Open("", 5003, 5004));
            Assert.Equal("invalid host", DRAirlite.GetLastError(IntPtr.Zero));
        }

        [Fact]
        public void CallbackGetsEventsWithTheUserPointerUntilUnregistered()
        {
            Assert.Equal(0, DRAirlite.RemoteOn(_handle, ModuleID.MODULE_3, ActionID.ACTIVATE));
            // Exactly one callback arrived, carrying the pointer given at registration.
            Assert.Equal(new IntPtr(42), Assert.Single(_users));
            Assert.Equal(StateID.ACTIVE, Last<STATE_ON>(CallbackID.STATE_ON, CallbackType.EVENT).Module3);

            Assert.Equal(0, DRAirlite.UnregisterCallback(_handle));
            // After unregistering, commands still succeed but nothing more is recorded, so the
            // list keeps its single entry.
            Assert.Equal(0, DRAirlite.RemoteOn(_handle, ModuleID.MODULE_3, ActionID.DEACTIVATE));
            Assert.Single(_received);
        }

        [Fact]
        public void RequestRepliesWithTheRequestedBlock()
        {
            // Module 8 is activated first so the requested VT block has an active entry to check.
            DRAirlite.RemoteVT(_handle, ModuleID.MODULE_8, ActionID.ACTIVATE);
            Assert.Equal(0, DRAirlite.Request(_handle, RequestID.STATE_VT_REQ));
            Assert.Equal(StateID.ACTIVE, Last<STATE_VT>(CallbackID.STATE_VT, CallbackType.REPLY).Module8);

            DRAirlite.Request(_handle, RequestID.FIRMWARE_REQ);
            Assert.True(Last<VERSION>(CallbackID.FIRMWARE, CallbackType.REPLY).major > 0);
            DRAirlite.Request(_handle, RequestID.CTRL_SWITCH_REQ);
            Assert.Equal(0, Last<CTRL_SWITCH>(CallbackID.CTRL_SWITCH, CallbackType.REPLY).States);
            DRAirlite.Request(_handle, RequestID.CONFIG_GPO_REQ);
            Assert.Equal(0, Last<int>(CallbackID.CONFIG_GPO, CallbackType.REPLY));
            // Data is non-zero here, so the 0 read above is a real value and not the default(T)
            // fallback.
            Assert.NotEqual(IntPtr.Zero, _received[_received.Count - 1].Data);
        }

        [Fact]
        public void LedCallsAreAnswered()
        {
            Assert.Equal(0, DRAirlite.CtrlLED(_handle, CtrlID.CTRL_ALL, ColorID.LED_RED));
            // LED replies carry no block, so Last returns null.
            Assert.Null(Last<object>(CallbackID.CTRL_LED, CallbackType.REPLY));
            Assert.Equal(0, DRAirlite.CtrlLEDBlink(_handle, CtrlID.CTRL_8B, ColorID.LED_GREEN, ColorID.LED_OFF, BlinkID.CTRL_FAST));
            Assert.Null(Last<object>(CallbackID.CTRL_LED_BLINK, CallbackType.REPLY));
        }

        [Fact]
        public void RemoteCommandsChangeTheirBlock()
        {
            DRAirlite.RemoteCue(_handle, CueID.CUE_AIR, ActionID.ACTIVATE);
            Assert.Equal(StateID.ACTIVE, Last<STATE_CUE>(CallbackID.STATE_CUE, CallbackType.EVENT).OnAir);
            // RemoteCue takes either a CueID or a ModuleID, and each sets its own entry of the cue
            // block.
            DRAirlite.RemoteCue(_handle, ModuleID.MODULE_2, ActionID.ACTIVATE);
            Assert.Equal(StateID.ACTIVE, Last<STATE_CUE>(CallbackID.STATE_CUE, CallbackType.EVENT).Module2);
            // One reset clears both the air cue and module 2.
            DRAirlite.RemoteCueReset(_handle);
            STATE_CUE cue = Last<STATE_CUE>(CallbackID.STATE_CUE, CallbackType.EVENT);
            Assert.Equal(StateID.INACTIVE, cue.OnAir);
            Assert.Equal(StateID.INACTIVE, cue.Module2);

            DRAirlite.RemoteAutoCueAnnouncer(_handle, ActionID.ACTIVATE);
            STATE_AUTOCUE autoCue = Last<STATE_AUTOCUE>(CallbackID.STATE_AUTO_CUE, CallbackType.EVENT);
            // Activating the announcer auto-cue leaves the CRM entry untouched.
            Assert.Equal(StateID.INACTIVE, autoCue.AutoCueCRM);
            Assert.Equal(StateID.ACTIVE, autoCue.AutoCueAnnouncer);

            DRAirlite.RemoteNonStop(_handle, ActionID.ACTIVATE);
            Assert.Equal(StateID.ACTIVE, Last<STATE_NON_STOP>(CallbackID.STATE_NON_STOP, CallbackType.EVENT).State);
            DRAirlite.RemoteComm(_handle, ModuleID.MODULE_3, ActionID.ACTIVATE);
            Assert.Equal(StateID.ACTIVE, Last<STATE_COMM>(CallbackID.STATE_COMM, CallbackType.EVENT).Module3);
            DRAirlite.RemoteCough(_handle, ModuleID.MODULE_1, ActionID.ACTIVATE);
            Assert.Equal(StateID.ACTIVE, Last<STATE_COUGH>(CallbackID.STATE_COUGH, CallbackType.EVENT).Module1);
            DRAirlite.RemoteVT(_handle, ModuleID.MODULE_5, ActionID.ACTIVATE);
            Assert.Equal(StateID.ACTIVE, Last<STATE_VT>(CallbackID.STATE_VT, CallbackType.EVENT).Module5);
        }

        [Fact]
        public void ToggleFlipsEachEntryAndAllReachesEveryModule()
        {
            DRAirlite.RemoteOn(_handle, ModuleID.MODULE_1, ActionID.ACTIVATE);
            // Toggling every module after activating module 1 flips it to INACTIVE and the
            // inactive modules 2 to 8 to ACTIVE.
            DRAirlite.RemoteOn(_handle, ModuleID.MODULE_ALL, ActionID.TOGGLE);
            STATE_ON on = Last<STATE_ON>(CallbackID.STATE_ON, CallbackType.EVENT);
            Assert.Equal(StateID.INACTIVE, on.Module1);
            Assert.Equal(StateID.ACTIVE, on.Module2);
            Assert.Equal(StateID.ACTIVE, on.Module8);
        }

        [Fact]
        public void TrackStateIsReported()
        {
            Assert.Equal(0, DRAirlite.TrackState(_handle, ModuleID.MODULE_2, TrackID.TRACK_ENDING));
            STATE_TRACK track = Last<STATE_TRACK>(CallbackID.STATE_TRACK, CallbackType.EVENT);
            Assert.Equal(TrackID.TRACK_ENDING, track.Module2);
            // An untouched module reads TRACK_STOPPED.
            Assert.Equal(TrackID.TRACK_STOPPED, track.Module1);
        }

        [Fact]
        public void LastErrorIsSetByAFailureAndClearedByASuccess()
        {
            // A fresh handle has no stored reason, so GetLastError gives null.
            Assert.Null(DRAirlite.GetLastError(_handle));
            Assert.Equal(-1, DRAirlite.Request(_handle, (RequestID)1));
            Assert.Equal("unknown request", DRAirlite.GetLastError(_handle));
            DRAirlite.Request(_handle, RequestID.STATE_ON_REQ);
            // A successful call clears the reason left by the failure before it.
            Assert.Null(DRAirlite.GetLastError(_handle));
        }

        [Fact]
        public void VersionIsFilledAndPrinted()
        {
            VERSION version = new VERSION();
            // VERSION is filled in place without ref, so it is a reference type, which is also why
            // null can be passed below.
            string text = DRAirlite.GetVersion(version);
            Assert.True(version.major > 0);
            Assert.Equal(string.Format("{0}.{1}.{2}.{3}", version.major, version.minor, version.build, version.revision), text);
            Assert.Null(DRAirlite.GetVersion(null));
        }

        [Fact]
        public void MessagePrintsStateTypeIdAndState()
        {
            Assert.Equal("STATE_ON.3 = 1", new DRAirliteMessage((int)CallbackID.STATE_ON, 3, 1).ToString());
        }

        /// <summary>
        /// Checks the failure code and the reason stored on this test's handle.
        /// </summary>
        void AssertFails(int result, string reason)
        {
            Assert.Equal(-1, result);
            Assert.Equal(reason, DRAirlite.GetLastError(_handle));
        }

        [Fact]
        public void RefusedCallsFailWithAReasonAndChangeNothing()
        {
            AssertFails(DRAirlite.RemoteOn(_handle, ModuleID.MODULE_1, (ActionID)3), "invalid action");
            AssertFails(DRAirlite.RemoteOn(_handle, (ModuleID)8, ActionID.ACTIVATE), "invalid module");
            // RemoteComm refuses MODULE_4, while MODULE_3 is accepted in
            // RemoteCommandsChangeTheirBlock.
            AssertFails(DRAirlite.RemoteComm(_handle, ModuleID.MODULE_4, ActionID.ACTIVATE), "invalid module");
            AssertFails(DRAirlite.Request(_handle, (RequestID)112), "unknown request");
            AssertFails(DRAirlite.CtrlLED(_handle, (CtrlID)16, ColorID.LED_RED), "invalid control");
            AssertFails(DRAirlite.CtrlLEDBlink(_handle, CtrlID.CTRL_1A, ColorID.LED_RED, (ColorID)3, BlinkID.CTRL_SLOW), "invalid colour");
            AssertFails(DRAirlite.CtrlLEDBlink(_handle, CtrlID.CTRL_1A, ColorID.LED_RED, ColorID.LED_OFF, (BlinkID)3), "invalid speed");
            AssertFails(DRAirlite.TrackState(_handle, ModuleID.MODULE_1, (TrackID)3), "invalid track state");
            // No refused call produced a callback.
            Assert.Empty(_received);

            DRAirlite.Request(_handle, RequestID.STATE_ON_REQ);
            // Module 1 is still inactive, so the refused RemoteOn calls changed no state.
            Assert.Equal(StateID.INACTIVE, Last<STATE_ON>(CallbackID.STATE_ON, CallbackType.REPLY).Module1);

            // Calls with a zero handle fail, and their reason is read with IntPtr.Zero.
            Assert.Equal(-1, DRAirlite.RemoteOn(IntPtr.Zero, ModuleID.MODULE_1, ActionID.ACTIVATE));
            Assert.Equal(-1, DRAirlite.Close(IntPtr.Zero));
            Assert.Equal("invalid handle", DRAirlite.GetLastError(IntPtr.Zero));
        }
    }
}
