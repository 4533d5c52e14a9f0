/*
 * Opens a session with the remote-control wrapper using a host and two UDP ports from the command
 * line, and registers a callback. It then sends a few remote commands and a state request, tries a
 * module number the wrapper refuses and prints its reason, and finally tears the session down in
 * order. The callback picks a struct layout by callback ID and copies the native block into it. It
 * then walks the layout's fields with reflection and prints every non-zero entry.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace VelriFen.RemoteControl.Example
{
    class Program
    {
        // Usage: dotnet run --project example [host] [udp receive port] [udp send port]
        static int Main(string[] args)
        {
            // Each argument is optional; ushort.Parse throws on text that is not a number from 0
            // to 65535.
            string host = args.Length > 0 ? args[0] : "127.0.0.1";
            ushort recvPort = args.Length > 1 ? ushort.Parse(args[1]) : (ushort)5001;
            ushort sendPort = args.Length > 2 ? ushort.Parse(args[2]) : (ushort)5002;

            Console.WriteLine("airlite.dll " + DRAirlite.GetVersion(new DRAirlite.VERSION()));
            IntPtr handle = DRAirlite.Open(host, recvPort, sendPort);
            // A zero handle means the open failed, so the reason is read with IntPtr.Zero instead
            // of a handle.
            if (handle == IntPtr.Zero)
            {
                Console.WriteLine("open failed: " + DRAirlite.GetLastError(IntPtr.Zero));
                return 1;
            }

            // The delegate is held in a local so GC.KeepAlive below can keep it reachable while
            // native code may still call it.
            DRAirlite.AIRLITE_CB callback = OnCallback;
            DRAirlite.RegisterCallback(handle, callback, IntPtr.Zero);
            DRAirlite.RemoteOn(handle, DRAirlite.ModuleID.MODULE_1, DRAirlite.ActionID.ACTIVATE);
            DRAirlite.RemoteCue(handle, DRAirlite.CueID.CUE_AIR, DRAirlite.ActionID.ACTIVATE);
            DRAirlite.TrackState(handle, DRAirlite.ModuleID.MODULE_1, DRAirlite.TrackID.TRACK_PLAYING);
            DRAirlite.Request(handle, DRAirlite.RequestID.STATE_ON_REQ);
            if (DRAirlite.RemoteOn(handle, (DRAirlite.ModuleID)8, DRAirlite.ActionID.ACTIVATE) != 0)
                Console.WriteLine("module 9 refused: " + DRAirlite.GetLastError(handle));
            // Unregistering comes before Close, and the delegate is kept alive until after that,
            // so no callback can reach a collected delegate.
            DRAirlite.UnregisterCallback(handle);
            GC.KeepAlive(callback);
            DRAirlite.Close(handle);
            return 0;
        }

        // Prints the active entries of a STATE_ON, STATE_CUE or STATE_TRACK block, numbered from 1.
        static void OnCallback(DRAirlite.CALLBACKDATA cbd, IntPtr user)
        {
            Type layout;
            switch (cbd.ID)
            {
                case DRAirlite.CallbackID.STATE_ON: layout = typeof(DRAirlite.STATE_ON); break;
                case DRAirlite.CallbackID.STATE_CUE: layout = typeof(DRAirlite.STATE_CUE); break;
                case DRAirlite.CallbackID.STATE_TRACK: layout = typeof(DRAirlite.STATE_TRACK); break;
                // Other callback IDs are printed by type and ID only, and Data is never read for
                // them.
                default: Console.WriteLine(cbd.Type + " " + cbd.ID); return;
            }
            object data = Marshal.PtrToStructure(cbd.Data, layout);
            // A field's index i becomes entry number i + 1, so the first field is entry 1.
            FieldInfo[] fields = layout.GetFields();
            for (int i = 0; i < fields.Length; i++)
            {
                // Convert.ToInt32 accepts the boxed enum fields, and entries equal to 0 are
                // skipped; for example, an active third STATE_ON entry with value 1 prints
                // "STATE_ON.3 = 1".
                int state = Convert.ToInt32(fields[i].GetValue(data));
                if (state != 0)
                    Console.WriteLine(cbd.Type + " " + new DRAirliteMessage((int)cbd.ID, i + 1, state));
            }
        }
    }
}
