/*
 * Wraps the native motion-control library behind an instance that remembers one controller handle.
 * Open asks the library for a handle and keeps it only when the result is positive, closing the
 * controller it held before. Every other instance method passes that handle, with its own
 * arguments, to the matching imported function and returns the library's code unchanged. Values
 * that are not codes come back through ref parameters, or through structs whose layout the native
 * side fills. Close sets the handle back to 0.
 */
namespace McapiNet
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    ///     This class contains the wrapper functions for the Mcapi.dll function calls.  An instance
    ///     holds the handle of one open controller and passes it to every call.
    /// </summary>
    public class Mcapi
    {
        /// <summary>
        /// The codes that the controller and dialog libraries return; TranslateErrorEx gives their text.
        /// </summary>
        public enum Error
        {
            /// <summary>
            /// NoError and ERROR_SUCCESS share the value 0, so they compare equal, and either name
            /// may be what ToString prints for a success.
            /// </summary>
            NoError = 0,
            ERROR_SUCCESS = 0,
            ERROR_NOT_INSTALLED = 1,
            ERROR_INVALID_HANDLE = 2,
            ERROR_INVALID_AXIS = 3,
            ERROR_INVALID_PARAMETER = 4,
            ERROR_INVALID_STATE = 5,
            ERROR_FILE = 6,
        }

        /// <summary>
        /// Flags lets the modes be combined with |; for example, OP_AUTO_INIT | OP_RESET gives
        /// 0x0003.
        /// </summary>
        [Flags]
        public enum OpenMode
        {
            OP_AUTO_INIT = 0x0001,
            OP_RESET = 0x0002,
        }

        /// <summary>
        /// Each bit is a mask of StatusEx.Status.
        /// </summary>
        public enum StatusBit
        {
            /// <summary>
            /// Each member is a single bit, so DecodeStatusEx reports a member as set exactly when
            /// that one bit of Status is 1.
            /// </summary>
            SB_AXIS_ON = 0x0001,
            SB_FATAL_FOLLOW = 0x0002,
            SB_IN_POSITION = 0x0004,
            OP_AT_TARGET = 0x0008,
            SB_DIR = 0x0010,
            SB_PLIM = 0x0020,
            SB_MLIM = 0x0040,
            SB_HOME = 0x0080,
            SB_INDEXER = 0x0100,
            SB_AMPFAULT = 0x0200,
        }

        public enum MotorType { MT_SERVO = 0, ST_OPEN_LOOP = 1, ST_CLOSED_LOOP = 2 }

        public enum InputMode { IN_ENCODER = 0, IN_STEP_DIR = 1 }

        public enum OperatingMode { OM_POSITION = 0, OM_VELOCITY = 1 }

        public enum ControllerType { CT_UNKNOWN = 0, CT_PCI = 1, CT_USB = 2, CT_ISA = 3 }

        public enum ModuleType { MODULE_NONE = 0, MODULE_SERVO = 1, MODULE_STEPPER = 2 }

        /// <summary>
        /// Sequential layout marshals the fields in their declared order, which the native structs
        /// must match; the enum-typed fields of AxisConfig go across as their int underlying type.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ParamEx
        {
            public int cbSize;
            public int NumberAxes;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AxisConfig
        {
            public int cbSize;
            public ModuleType ModuleType;
            public MotorType MotorType;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct StatusEx
        {
            /// <summary>
            /// McapiNetTests sets cbSize to Marshal.SizeOf of the struct before passing it to
            /// GetStatusEx.
            /// </summary>
            public int cbSize;
            public int Status;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Scaling
        {
            public double Scale;
        }

        #region McapiDLLImports
        /// <summary>
        /// Every import below resolves this one library name, so all the wrappers call into the
        /// same loaded module.
        /// </summary>
        const string mcapidll = "mcapi64.dll";

        /// <summary>
        /// Returns the new handle, which is > 0, or the negated error code.
        /// </summary>
        [DllImport(mcapidll, CharSet = CharSet.Ansi)]
        private static extern short MCAPI_Open(short id, OpenMode mode, string name);

        [DllImport(mcapidll)]
        private static extern Error MCAPI_Close(short hCtlr);

        /// <summary>
        /// The marshaler copies the native text back into the StringBuilder; the tests pass the
        /// builder's Capacity as size.
        /// </summary>
        [DllImport(mcapidll, CharSet = CharSet.Ansi)]
        private static extern Error MCAPI_TranslateErrorEx(Error error, StringBuilder buffer, int size);

        [DllImport(mcapidll)]
        private static extern Error MCAPI_Reset(short hCtlr, short mode);

        [DllImport(mcapidll)]
        private static extern Error MCAPI_GetConfigurationEx(short hCtlr, ref ParamEx param);

        [DllImport(mcapidll)]
        private static extern Error MCAPI_GetAxisConfiguration(short hCtlr, short axis, ref AxisConfig config);

        [DllImport(mcapidll)]
        private static extern Error MCAPI_GetModuleInputMode(short hCtlr, short axis, ref InputMode mode);

        [DllImport(mcapidll)]
        private static extern Error MCAPI_GetOperatingMode(short hCtlr, short axis, ref OperatingMode mode);

        [DllImport(mcapidll)]
        private static extern Error MCAPI_SetOperatingMode(short hCtlr, short axis, short flags, OperatingMode mode);

        [DllImport(mcapidll)]
        private static extern Error MCAPI_GetScale(short hCtlr, short axis, ref Scaling scaling);

        [DllImport(mcapidll)]
        private static extern Error MCAPI_GetPositionEx(short hCtlr, short axis, ref double position);

        [DllImport(mcapidll)]
        private static extern Error MCAPI_GetOptimalEx(short hCtlr, short axis, ref double position);

        [DllImport(mcapidll)]
        private static extern Error MCAPI_GetTargetEx(short hCtlr, short axis, ref double position);

        [DllImport(mcapidll)]
        private static extern Error MCAPI_GetFollowingError(short hCtlr, short axis, ref double error);

        [DllImport(mcapidll)]
        private static extern Error MCAPI_GetStatusEx(short hCtlr, short axis, ref StatusEx status);

        /// <summary>
        /// Returns 1 when the axis has stopped, 0 while it moves, or the negated error code.
        /// </summary>
        [DllImport(mcapidll)]
        private static extern int MCAPI_IsStopped(short hCtlr, short axis, double timeout);

        /// <summary>
        /// By default a C# bool is marshaled as a 4-byte Win32 BOOL, 1 for true and 0 for false.
        /// </summary>
        [DllImport(mcapidll)]
        private static extern Error MCAPI_EnableAxis(short hCtlr, short axis, bool on);

        [DllImport(mcapidll)]
        private static extern Error MCAPI_Stop(short hCtlr, short axis);

        [DllImport(mcapidll)]
        private static extern Error MCAPI_Abort(short hCtlr, short axis);

        [DllImport(mcapidll)]
        private static extern Error MCAPI_GoHome(short hCtlr, short axis);

        [DllImport(mcapidll)]
        private static extern Error MCAPI_SetPosition(short hCtlr, short axis, double position);

        [DllImport(mcapidll)]
        private static extern Error MCAPI_MoveAbsolute(short hCtlr, short axis, double position);

        [DllImport(mcapidll)]
        private static extern Error MCAPI_MoveRelative(short hCtlr, short axis, double distance);
        #endregion

        /// <summary>
        /// 0 means no controller is open. Open is the only place that stores a positive value, and
        /// Close puts it back to 0.
        /// </summary>
        private short handle = 0;

        /// <summary>
        /// The handle of the open controller, > 0 while one is open.
        /// </summary>
        public short Handle
        {
            get { return handle; }
        }

        /// <summary>
        /// The present controller stays open until the new one has opened, so a failed open keeps it.
        /// </summary>
        public Error Open(short id, OpenMode mode, string name)
        {
            // A result of 0 or less carries the error code with its sign flipped; for example, -1
            // becomes (Error)1, ERROR_NOT_INSTALLED, which is what the test that opens ID 9 sees.
            short result = MCAPI_Open(id, mode, name);
            if (result <= 0)
                return (Error)(-result);
            // Closing only after the new open has succeeded leaves the old handle in place on
            // failure. Close's own result is dropped here, and on the first Open it is called with
            // handle 0.
            Close();
            handle = result;
            return Error.ERROR_SUCCESS;
        }

        public Error Close()
        {
            // The native close gets whatever handle is held, 0 included, and the field is cleared
            // whatever the library answers.
            Error error = MCAPI_Close(handle);
            handle = 0;
            return error;
        }

        /// <summary>
        /// This call does not use the handle, so it works on an instance that has opened nothing,
        /// as MainFormTests does with new Mcapi().
        /// </summary>
        public Error TranslateErrorEx(Error error, StringBuilder buffer, int size)
        {
            return MCAPI_TranslateErrorEx(error, buffer, size);
        }

        public Error Reset(short mode)
        {
            return MCAPI_Reset(handle, mode);
        }

        /// <summary>
        /// The native call fills the struct passed by ref; like the other getters, this method
        /// checks nothing itself and returns the library's code.
        /// </summary>
        public Error GetConfigurationEx(ref ParamEx param)
        {
            return MCAPI_GetConfigurationEx(handle, ref param);
        }

        public Error GetAxisConfiguration(short axis, ref AxisConfig config)
        {
            return MCAPI_GetAxisConfiguration(handle, axis, ref config);
        }

        public Error GetModuleInputMode(short axis, ref InputMode mode)
        {
            return MCAPI_GetModuleInputMode(handle, axis, ref mode);
        }

        public Error GetOperatingMode(short axis, ref OperatingMode mode)
        {
            return MCAPI_GetOperatingMode(handle, axis, ref mode);
        }

        public Error SetOperatingMode(short axis, short flags, OperatingMode mode)
        {
            return MCAPI_SetOperatingMode(handle, axis, flags, mode);
        }

        public Error GetScale(short axis, ref Scaling scaling)
        {
            return MCAPI_GetScale(handle, axis, ref scaling);
        }

        public Error GetPositionEx(short axis, ref double position)
        {
            // On an error the ref value can be left untouched: after Close, the test sees position
            // stay 5 while ERROR_INVALID_HANDLE comes back.
            return MCAPI_GetPositionEx(handle, axis, ref position);
        }

        public Error GetOptimalEx(short axis, ref double position)
        {
            return MCAPI_GetOptimalEx(handle, axis, ref position);
        }

        public Error GetTargetEx(short axis, ref double position)
        {
            return MCAPI_GetTargetEx(handle, axis, ref position);
        }

        public Error GetFollowingError(short axis, ref double error)
        {
            return MCAPI_GetFollowingError(handle, axis, ref error);
        }

        public Error GetStatusEx(short axis, ref StatusEx status)
        {
            return MCAPI_GetStatusEx(handle, axis, ref status);
        }

        /// <summary>
        /// status is only read, never changed. For example, Status 0x0084 masked with SB_HOME
        /// (0x0080) gives 0x0080, so the result is true; masked with SB_AXIS_ON (0x0001) it gives
        /// 0, so the result is false.
        /// </summary>
        public bool DecodeStatusEx(ref StatusEx status, StatusBit bit)
        {
            return (status.Status & (int)bit) != 0;
        }

        /// <summary>
        /// Waits up to timeout seconds for the axis to stop. A bad handle or axis gives false.
        /// </summary>
        public bool IsStopped(short axis, double timeout)
        {
            // The native result is 1, 0 or a negated code. Comparing with 1 folds both 0 (still
            // moving) and any error into false, so a false result does not tell them apart.
            return MCAPI_IsStopped(handle, axis, timeout) == 1;
        }

        public Error EnableAxis(short axis, bool on)
        {
            return MCAPI_EnableAxis(handle, axis, on);
        }

        public Error Stop(short axis)
        {
            return MCAPI_Stop(handle, axis);
        }

        public Error Abort(short axis)
        {
            return MCAPI_Abort(handle, axis);
        }

        public Error GoHome(short axis)
        {
            return MCAPI_GoHome(handle, axis);
        }

        public Error SetPosition(short axis, double position)
        {
            return MCAPI_SetPosition(handle, axis, position);
        }

        public Error MoveAbsolute(short axis, double position)
        {
            return MCAPI_MoveAbsolute(handle, axis, position);
        }

        public Error MoveRelative(short axis, double distance)
        {
            return MCAPI_MoveRelative(handle, axis, distance);
        }
    }
}
