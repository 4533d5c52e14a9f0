/*
 * Declares the managed side of a native remote-control library. It has sequential-layout classes
 * and int-backed enums that mirror the library's data, a cdecl callback signature, and P/Invoke
 * entry points bound to the DLL named in _myModuleName. A caller gets an IntPtr handle from Open
 * and passes it to every other per-device call. With it the caller registers an AIRLITE_CB to
 * receive CALLBACKDATA, sends Request, Remote*, Ctrl* and TrackState commands, and finally hands
 * the handle to Close. Open and the two private imports return pointers, and every other import
 * returns an int that is passed back to the caller uninterpreted. GetLastError and GetVersion are
 * the only wrappers; they turn returned ANSI string pointers into managed strings.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace VelriFen.RemoteControl
{
    /// <summary>
    /// Drops the runtime's per-call security stack walk for unmanaged code, so callers of these
    /// public methods are not checked for unmanaged-code permission on each call.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public sealed class DRAirlite
    {

        #region DLL Import

        /// <summary>
        /// Used by every DllImport below. The runtime loads the library when one of them is first
        /// called, so a missing file shows up as DllNotFoundException at that call rather than when
        /// the class is loaded.
        /// </summary>
        private const string _myModuleName = "airlite.dll";

        #endregion
        #region Structure Definitions

        //*** STRUCTURES ***

        [StructLayout(LayoutKind.Sequential)]
        public sealed class CALLBACKDATA {
            /// <summary>
            /// ID and Type are int-backed enums, so each takes four bytes in the sequential layout.
            /// ID values equal the RequestID numbers of the same name, e.g. STATE_CUE 97 and
            /// STATE_CUE_REQ 97.
            /// </summary>
            public CallbackID ID;
            public CallbackType Type;
            /// <summary>
            /// Nothing in this class dereferences this pointer. A handler has to read it itself,
            /// e.g. with Marshal.PtrToStructure, choosing the layout from ID.
            /// </summary>
            public IntPtr Data;
        }

        /// <summary>
        /// Declared as a class rather than a struct so that passing an instance to _GetVersion
        /// marshals a pointer to it. The four Int32 fields form a 16-byte block in the order major,
        /// minor, build, revision.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public sealed class VERSION {
            public Int32 major;
            public Int32 minor;
            public Int32 build;
            public Int32 revision;
        }

        [StructLayout(LayoutKind.Sequential)]
        public sealed class CTRL_SWITCH {
            /// <summary>
            /// A single 16-bit field, so this layout is 2 bytes, unlike the other layouts here,
            /// whose fields are four bytes each.
            /// </summary>
            public ushort States;
        }

        [StructLayout(LayoutKind.Sequential)]
        public sealed class STATE_ON {
            /// <summary>
            /// Eight four-byte StateID fields, 32 bytes in all, with Module1 at offset 0 and
            /// Module8 at offset 28.
            /// </summary>
            public StateID Module1;
            public StateID Module2;
            public StateID Module3;
            public StateID Module4;
            public StateID Module5;
            public StateID Module6;
            public StateID Module7;
            public StateID Module8;
        }

        [StructLayout(LayoutKind.Sequential)]
        public sealed class STATE_CUE {
            /// <summary>
            /// Field order parallels CueID: Module1 to Module8 sit at offsets 0 to 28 like
            /// CUE_MOD_1 to CUE_MOD_8 (values 0 to 7). Aux, NonStop and OnAir follow at 32, 36 and
            /// 40, like values 8, 9 and 10, for 44 bytes in total.
            /// </summary>
            public StateID Module1;
            public StateID Module2;
            public StateID Module3;
            public StateID Module4;
            public StateID Module5;
            public StateID Module6;
            public StateID Module7;
            public StateID Module8;
            public StateID Aux;
            public StateID NonStop;
            public StateID OnAir;
        }

        [StructLayout(LayoutKind.Sequential)]
        public sealed class STATE_FADER {
            public StateID Module1;
            public StateID Module2;
            public StateID Module3;
            public StateID Module4;
            public StateID Module5;
            public StateID Module6;
            public StateID Module7;
            public StateID Module8;
        }

        [StructLayout(LayoutKind.Sequential)]
        public sealed class STATE_AUTOCUE {
            public StateID AutoCueCRM;
            public StateID AutoCueAnnouncer;
        }

        [StructLayout(LayoutKind.Sequential)]
        public sealed class STATE_SRC_SEL {
            /// <summary>
            /// Each module holds a SrcSelID, SRC_LINE (0) or SRC_MIC_USB_VOIP (1), instead of an
            /// on/off StateID.
            /// </summary>
            public SrcSelID Module1;
            public SrcSelID Module2;
            public SrcSelID Module3;
            public SrcSelID Module4;
            public SrcSelID Module5;
            public SrcSelID Module6;
            public SrcSelID Module7;
            public SrcSelID Module8;
        }

        [StructLayout(LayoutKind.Sequential)]
        public sealed class STATE_NON_STOP {
            public StateID State;
        }

        [StructLayout(LayoutKind.Sequential)]
        public sealed class STATE_MIC_ON {
            public StateID State;
        }

        [StructLayout(LayoutKind.Sequential)]
        public sealed class STATE_GPO {
            public StateID Gpo1;
            public StateID Gpo2;
        }

        [StructLayout(LayoutKind.Sequential)]
        public sealed class STATE_ONAIR {
            public StateID OnAir1;
            public StateID OnAir2;
        }

        [StructLayout(LayoutKind.Sequential)]
        public sealed class STATE_SILENCE_DETECTION {
            /// <summary>
            /// Uses SilenceStateID (IDLE 0, ALARM 1) instead of StateID. Both are int-sized, so the
            /// layout is still four bytes.
            /// </summary>
            public SilenceStateID State;
        }

        [StructLayout(LayoutKind.Sequential)]
        public sealed class STATE_MODULE {
            public StateID Module1;
            public StateID Module2;
            public StateID Module3;
            public StateID Module4;
            public StateID Module5;
            public StateID Module6;
            public StateID Module7;
            public StateID Module8;
        }

        [StructLayout(LayoutKind.Sequential)]
        public sealed class STATE_CRM_MUTE {
            public StateID State;
        }

        [StructLayout(LayoutKind.Sequential)]
        public sealed class STATE_TRACK {
            /// <summary>
            /// Each module carries a three-valued TrackID (0 stopped, 1 playing, 2 ending). These
            /// are the same values TrackState sends.
            /// </summary>
            public TrackID Module1;
            public TrackID Module2;
            public TrackID Module3;
            public TrackID Module4;
            public TrackID Module5;
            public TrackID Module6;
            public TrackID Module7;
            public TrackID Module8;
        }

        [StructLayout(LayoutKind.Sequential)]
        public sealed class STATE_COMM {
            public StateID Module1;
            public StateID Module2;
            public StateID Module3;
        }

        [StructLayout(LayoutKind.Sequential)]
        public sealed class STATE_COUGH {
            public StateID Module1;
            public StateID Module2;
            public StateID Module3;
        }

        [StructLayout(LayoutKind.Sequential)]
        public sealed class STATE_VT {
            public StateID Module1;
            public StateID Module2;
            public StateID Module3;
            public StateID Module4;
            public StateID Module5;
            public StateID Module6;
            public StateID Module7;
            public StateID Module8;
        }

        [StructLayout(LayoutKind.Sequential)]
        public sealed class STATE_PHONE_RING {
            public StateID State;
        }

        #endregion
        #region Callback Definitions

        //*** CALLBACK DEFINITIONS ***

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void AIRLITE_CB(CALLBACKDATA cbd, IntPtr user);

        #endregion
        #region ENUMERATIONS

        //*** ENUMERATIONS ***

        public enum ActionID : int {
            /// <summary>
            /// Passed as the action argument of the Remote* calls. Being int-backed, it marshals as
            /// a four-byte integer.
            /// </summary>
            DEACTIVATE          = 0,
            ACTIVATE            = 1,
            TOGGLE              = 2
        };

        public enum BlinkID : int {
            CTRL_SLOW           = 0,
            CTRL_NORMAL         = 1,
            CTRL_FAST           = 2,
        };

        /// <summary>
        /// Numbers are grouped in ranges: 0 firmware, 32 to 34 control items, 64 to 77
        /// configuration, 96 to 112 state layouts, and 128 metering.
        /// </summary>
        public enum CallbackID : int {
            FIRMWARE                    = 0,
            CTRL_LED                    = 32,
            CTRL_LED_BLINK              = 33,
            CTRL_SWITCH                 = 34,
            CONFIG_AUTO_ON              = 64,
            CONFIG_CUE_RESET            = 65,
            CONFIG_ON_AIR               = 66,
            CONFIG_CRM_MUTE             = 67,
            CONFIG_CRM_AUTO_CUE_RESET   = 68,
            CONFIG_STUDIO_REMOTE        = 69,
            CONFIG_CUE_INTERLOCK        = 70,
            CONFIG_GPO                  = 71,
            CONFIG_CUE                  = 72,
            CONFIG_ON                   = 73,
            CONFIG_FADER_RESERVE        = 74,
            CONFIG_SILENCE_DETECTION    = 75,
            CONFIG_PHANTOM              = 76,
            CONFIG_MIC_AT_LINE          = 77,
            STATE_ON                    = 96,
            STATE_CUE                   = 97,
            STATE_FADER                 = 98,
            STATE_AUTO_CUE              = 99,
            STATE_SRC_SEL               = 100,
            STATE_NON_STOP              = 101,
            STATE_MIC_ON                = 102,
            STATE_GPO                   = 103,
            STATE_ON_AIR                = 104,
            STATE_SILENCE_DETECTION     = 105,
            STATE_MODULE                = 106,
            STATE_CRM_MUTE              = 107,
            STATE_TRACK                 = 108,
            STATE_COMM                  = 109,
            STATE_COUGH                 = 110,
            STATE_VT                    = 111,
            STATE_PHONE_RINGING         = 112,
            /// <summary>
            /// METERING (128), STATE_PHONE_RINGING (112) and the CTRL_LED pair (33 and, with
            /// CTRL_SWITCH, 34) are the values with no RequestID member of the same number, apart
            /// from CTRL_SWITCH_REQ 32 matching CTRL_LED's neighbour.
            /// </summary>
            METERING                    = 128
        };

        public enum CallbackType : int {
            REPLY   = 0,
            EVENT   = 1
        };

        /// <summary>
        /// These values serve as the color for CtrlLED and as both the on and off colors of
        /// CtrlLEDBlink.
        /// </summary>
        public enum ColorID : int {
            LED_OFF			            = 0,
            LED_RED			            = 1,
            LED_GREEN			        = 2
        };

        /// <summary>
        /// Controls are numbered row by row: the A row uses 0 to 7 and the B row 8 to 15. A
        /// control's B id is its A id plus 8, e.g. CTRL_3A 2 becomes CTRL_3B 10, and CTRL_ALL takes
        /// 255, outside both rows.
        /// </summary>
        public enum CtrlID : int {
            CTRL_1A			            = 0,
            CTRL_2A			            = 1,
            CTRL_3A			            = 2,
            CTRL_4A			            = 3,
            CTRL_5A			            = 4,
            CTRL_6A			            = 5,
            CTRL_7A			            = 6,
            CTRL_8A			            = 7,
            CTRL_1B			            = 8,
            CTRL_2B			            = 9,
            CTRL_3B			            = 10,
            CTRL_4B			            = 11,
            CTRL_5B			            = 12,
            CTRL_6B			            = 13,
            CTRL_7B			            = 14,
            CTRL_8B			            = 15,
            CTRL_ALL			        = 255
        };

        /// <summary>
        /// Modules 1 to 8 map to 0 to 7, the same numbers ModuleID uses, followed by AUX 8,
        /// NON_STOP 9 and AIR 10. The value 255 is shared with ModuleID.MODULE_ALL.
        /// </summary>
        public enum CueID : int {
            CUE_MOD_1			        = 0,
            CUE_MOD_2			        = 1,
            CUE_MOD_3			        = 2,
            CUE_MOD_4			        = 3,
            CUE_MOD_5			        = 4,
            CUE_MOD_6			        = 5,
            CUE_MOD_7			        = 6,
            CUE_MOD_8			        = 7,
            CUE_AUX			            = 8,
            CUE_NON_STOP		        = 9,
            CUE_AIR			            = 10,
            CUE_ALL			            = 255
        };

        /// <summary>
        /// Zero-based: MODULE_1 is 0, so module n is passed as n minus 1.
        /// </summary>
        public enum ModuleID : int {
            MODULE_1			        = 0,
            MODULE_2			        = 1,
            MODULE_3			        = 2,
            MODULE_4			        = 3,
            MODULE_5			        = 4,
            MODULE_6			        = 5,
            MODULE_7			        = 6,
            MODULE_8			        = 7,
            MODULE_ALL			        = 255
        };

        /// <summary>
        /// Sent through Request. Each value equals the CallbackID of the same name (e.g.
        /// STATE_VT_REQ 111 and STATE_VT 111), so a callback's ID can be compared with the request
        /// that names it.
        /// </summary>
        public enum RequestID : int {
            FIRMWARE_REQ		        = 0,
            CTRL_SWITCH_REQ		        = 32,
            CONFIG_AUTO_ON_REQ	        = 64,
	        CONFIG_CUE_RESET_REQ        = 65,
	        CONFIG_ON_AIR_REQ           = 66,
	        CONFIG_CRM_MUTE_REQ         = 67,
	        CONFIG_CRM_AUTO_CUE_RESET_REQ = 68,
	        CONFIG_STUDIO_REMOTE_REQ    = 69,
	        CONFIG_CUE_INTERLOCK_REQ    = 70,
	        CONFIG_GPO_REQ              = 71,
	        CONFIG_CUE_REQ              = 72,
	        CONFIG_ON_REQ               = 73,
	        CONFIG_FADER_RESERVE_REQ    = 74,
	        CONFIG_SILENCE_DETECTION_REQ = 75,
	        CONFIG_PHANTOM_REQ          = 76,
	        CONFIG_MIC_AT_LINE_REQ      = 77,
	        STATE_ON_REQ                = 96,
	        STATE_CUE_REQ               = 97,
	        STATE_FADER_REQ             = 98,
	        STATE_AUTO_CUE_REQ          = 99,
	        STATE_SRC_SEL_REQ           = 100,
	        STATE_NON_STOP_REQ          = 101,
	        STATE_MIC_ON_REQ            = 102,
	        STATE_GPO_REQ               = 103,
	        STATE_ON_AIR_REQ            = 104,
	        STATE_SILENCE_DETECTION_REQ = 105,
	        STATE_MODULE_REQ            = 106,
	        STATE_CRM_MUTE_REQ          = 107,
	        STATE_TRACK_REQ             = 108,
	        STATE_COMM_REQ              = 109,
	        STATE_COUGH_REQ             = 110,
	        STATE_VT_REQ                = 111
        };

        public enum SilenceStateID : int {
            IDLE			            = 0,
            ALARM			            = 1
        };

        public enum SrcSelID : int {
            SRC_LINE		            = 0,
            SRC_MIC_USB_VOIP	        = 1
        };

        /// <summary>
        /// Two-valued state used by most of the layouts above. A field holding another number still
        /// marshals; it just names no member.
        /// </summary>
        public enum StateID : int {
            INACTIVE 		            = 0,
            ACTIVE 			            = 1
        };

        public enum TrackID : int {
            TRACK_STOPPED		        = 0,
            TRACK_PLAYING		        = 1,
            TRACK_ENDING		        = 2
        };

        #endregion

        #region DLLImports

        /// <summary>
        /// The host string is marshaled as a null-terminated ANSI string because of LPStr, whatever
        /// CharSet says. The IntPtr result is the handle every later call in this class takes,
        /// Close included.
        /// </summary>
        [DllImport(_myModuleName, EntryPoint="airlite_open", CallingConvention=CallingConvention.Cdecl, CharSet = CharSet.Auto)] 
        public static extern IntPtr Open([In(), MarshalAs(UnmanagedType.LPStr)] string remotehost, ushort udp_recv_port, ushort udp_send_port);

        [DllImport(_myModuleName, EntryPoint="airlite_close", CallingConvention=CallingConvention.Cdecl, CharSet = CharSet.Auto)] 
        public static extern int Close(IntPtr handle);

        /// <summary>
        /// The delegate becomes a native function pointer only for the duration of this call, and
        /// the marshaler does not keep it alive afterwards. The caller must therefore hold a
        /// reference to the AIRLITE_CB instance for as long as it stays registered, or a later
        /// native call into a collected delegate fails.
        /// </summary>
        [DllImport(_myModuleName, EntryPoint="airlite_register_callback", CallingConvention=CallingConvention.Cdecl, CharSet = CharSet.Auto)] 
        public static extern int RegisterCallback(IntPtr handle, AIRLITE_CB callback, IntPtr user);

        [DllImport(_myModuleName, EntryPoint="airlite_unregister_callback", CallingConvention=CallingConvention.Cdecl, CharSet = CharSet.Auto)] 
        public static extern int UnregisterCallback(IntPtr handle);

        /// <summary>
        /// The signature has no output parameter, so any data asked for has to come back another
        /// way, such as through the registered callback.
        /// </summary>
        [DllImport(_myModuleName, EntryPoint="airlite_request", CallingConvention=CallingConvention.Cdecl, CharSet = CharSet.Auto)] 
        public static extern int Request(IntPtr handle, RequestID request);

        [DllImport(_myModuleName, EntryPoint="airlite_ctrl_led", CallingConvention=CallingConvention.Cdecl, CharSet = CharSet.Auto)] 
        public static extern int CtrlLED(IntPtr handle, CtrlID id, ColorID color);

        [DllImport(_myModuleName, EntryPoint="airlite_ctrl_led_blink", CallingConvention=CallingConvention.Cdecl, CharSet = CharSet.Auto)] 
        public static extern int CtrlLEDBlink(IntPtr handle, CtrlID id, ColorID colorOn, ColorID colorOff, BlinkID speed);

        [DllImport(_myModuleName, EntryPoint = "airlite_remote_on", CallingConvention=CallingConvention.Cdecl, CharSet = CharSet.Auto)] 
        public static extern int RemoteOn(IntPtr handle, ModuleID module, ActionID action);

        /// <summary>
        /// This overload and the next bind the same native entry point. Because ModuleID and CueID
        /// share 0 to 7 and 255, MODULE_2 and CUE_MOD_2 both pass the integer 1.
        /// </summary>
        [DllImport(_myModuleName, EntryPoint="airlite_remote_cue", CallingConvention=CallingConvention.Cdecl, CharSet = CharSet.Auto)] 
        public static extern int RemoteCue(IntPtr handle, ModuleID module, ActionID action);

        /// <summary>
        /// Only this CueID overload can express AUX (8), NON_STOP (9) and AIR (10).
        /// </summary>
        [DllImport(_myModuleName, EntryPoint="airlite_remote_cue", CallingConvention=CallingConvention.Cdecl, CharSet = CharSet.Auto)] 
        public static extern int RemoteCue(IntPtr handle, CueID cue, ActionID action);

        [DllImport(_myModuleName, EntryPoint="airlite_remote_cue_reset", CallingConvention=CallingConvention.Cdecl, CharSet = CharSet.Auto)] 
        public static extern int RemoteCueReset(IntPtr handle);

        [DllImport(_myModuleName, EntryPoint="airlite_remote_auto_cue_announcer", CallingConvention=CallingConvention.Cdecl, CharSet = CharSet.Auto)] 
        public static extern int RemoteAutoCueAnnouncer(IntPtr handle, ActionID action);

        [DllImport(_myModuleName, EntryPoint="airlite_remote_auto_cue_crm", CallingConvention=CallingConvention.Cdecl, CharSet = CharSet.Auto)] 
        public static extern int RemoteAutoCueCRM(IntPtr handle, ActionID action);

        [DllImport(_myModuleName, EntryPoint="airlite_remote_non_stop", CallingConvention=CallingConvention.Cdecl, CharSet = CharSet.Auto)] 
        public static extern int RemoteNonStop(IntPtr handle, ActionID action);

        [DllImport(_myModuleName, EntryPoint="airlite_remote_comm", CallingConvention=CallingConvention.Cdecl, CharSet = CharSet.Auto)] 
        public static extern int RemoteComm(IntPtr handle, ModuleID module, ActionID action);

        [DllImport(_myModuleName, EntryPoint="airlite_remote_cough", CallingConvention=CallingConvention.Cdecl, CharSet = CharSet.Auto)] 
        public static extern int RemoteCough(IntPtr handle, ModuleID module, ActionID action);

        [DllImport(_myModuleName, EntryPoint="airlite_remote_vt", CallingConvention=CallingConvention.Cdecl, CharSet = CharSet.Auto)] 
        public static extern int RemoteVT(IntPtr handle, ModuleID module, ActionID action);

        /// <summary>
        /// Sends one module's TrackID; these are the same three values that appear per module in
        /// STATE_TRACK.
        /// </summary>
        [DllImport(_myModuleName, EntryPoint="airlite_track_state", CallingConvention=CallingConvention.Cdecl, CharSet = CharSet.Auto)] 
        public static extern int TrackState(IntPtr handle, ModuleID module, TrackID state);

        /// <summary>
        /// Kept private because it returns a raw char pointer; callers go through GetLastError,
        /// which converts it.
        /// </summary>
        [DllImport(_myModuleName, EntryPoint="airlite_get_last_error", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)] 
        private static extern IntPtr _GetLastError(IntPtr handle);

        /// <summary>
        /// Marked In and Out, so the numbers the native side writes into version are visible in the
        /// caller's VERSION object after the call, alongside the returned string pointer.
        /// </summary>
        [DllImport(_myModuleName, EntryPoint="airlite_library_version", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern IntPtr _GetVersion([In, Out] VERSION version);

        #endregion
        #region Wrap Functions

        /// <summary>
        /// Reads the error text for a handle. A non-null pointer is decoded as a null-terminated
        /// ANSI string, and a null pointer yields null rather than an empty string.
        /// </summary>
        public static string GetLastError(IntPtr handle)
        {
            IntPtr result = _GetLastError(handle);
            if (result != IntPtr.Zero)
                return Marshal.PtrToStringAnsi(result);
            return null;
        }

        /// <summary>
        /// Gives two results: the fields of the passed VERSION are filled by the native call, and
        /// the returned string is decoded from the returned pointer, or is null when that pointer
        /// is zero. Pass an allocated VERSION to read the numbers back.
        /// </summary>
        public static string GetVersion(VERSION version)
        {
            IntPtr result = _GetVersion(version);
            if (result != IntPtr.Zero)
                return Marshal.PtrToStringAnsi(result);
            return null;
        }

        #endregion
    }

}
