/*
 * Wraps the native mcdlg64.dll setup dialogs and settings files for the controllers handled by
 * Mcapi, plus an exception type that carries an Mcapi.Error code. The private extern declarations
 * return raw ints, and each public wrapper takes an Mcapi object and passes its Handle to the
 * native call. Each wrapper then converts the int result to Mcapi.Error through ProcessException.
 * A few entry points are exposed directly as public externs and return their native results
 * unchanged.
 */
namespace McapiNet
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    using static Mcapi;

    /// <summary>
    ///     This calss contains an exception class for the Mcapi wrapper dll.
    /// </summary>
    public class McapiException : ApplicationException
    {
        /// <summary>
        /// The Mcapi.Error code given to the constructor, kept alongside the message and inner
        /// exception.
        /// </summary>
        private Mcapi.Error error;

        /// <summary>
        /// With no arguments the error code is NoError, the message is a fixed text, and there is
        /// no inner exception.
        /// </summary>
        public McapiException() : this(Mcapi.Error.NoError, "A McapiException has been thrown", null) { }
        public McapiException(Mcapi.Error err, string message) : this(err, message, null) { }
        public McapiException(Mcapi.Error err, string message, Exception innerE) : base(message, innerE)
        {
            this.error = err;
        }
    }

    /// <summary>
    ///     This class contains the wrapper function for all of the Mcdlg.dll function calls.  The Mdlg dll
    ///     provides a number of basic dialog-level wrapper functions for our controller.
    /// </summary>
    public class Mcdlg
    {
        /// <summary>
        /// Bit values overlap: Prompt and NameOnly are both 0x0001, and NoMotion and DescOnly are
        /// both 0x0002. What a bit means depends on the native call it is passed to, so use only
        /// the names meant for that call.
        /// </summary>
        [Flags]
        public enum Flags
        {
            None = 0,
            NameOnly = 0x0001,
            DescOnly = 0x0002,
            Prompt = 0x0001,
            NoMotion = 0x0002,
            NoFilter = 0x0004,
            NoPhase = 0x0008,
            NoPosition = 0x0010,
            NoScale = 0x0020,
            NoHardLimits = 0x0040,
            NoSoftLimits = 0x0080,
            NoRates = 0x0100,
            NoProfiles = 0x0200,
            NoMisc = 0x0400,
            CheckActive = 0x0800,
            NoOutputMode = 0x1000,
        }

        /// <summary>
        /// The flags of single calls. Those passed together to one call have bits of their own.
        /// </summary>
        public const Flags SCF_DEFAULT = Flags.None;
        public const Flags SF_DEFAULT = Flags.None;
        /// <summary>
        /// These constants are cast from raw numbers because they reuse or extend the enum bits.
        /// For example, RDF_AXIS_SETTINGS and SDF_AXIS_SETTINGS are both 0x0001, the same bit as
        /// Prompt.
        /// </summary>
        public const Flags MDF_MATCH = (Flags)0x0004;
        public const Flags CAF_ENABLE = (Flags)0x2000;
        public const Flags CAF_AUTO_INIT = (Flags)0x4000;
        public const Flags RDF_AXIS_SETTINGS = (Flags)0x0001;
        public const Flags RDF_AUTO_INIT = (Flags)0x0002;
        public const Flags SDF_AXIS_SETTINGS = (Flags)0x0001;
        public const Flags SDF_FLASH = (Flags)0x0002;

        #region McdlgDLLImports
        /// <summary>
        /// Every import below resolves to this 64-bit DLL name, so the process must run as 64-bit
        /// for the calls to bind.
        /// </summary>
        const string mcdlgdll = "mcdlg64.dll";

        [DllImport(mcdlgdll, EntryPoint = "MCDLG_AboutBox", CharSet = CharSet.Ansi)]
        public static extern Error AboutBox(IntPtr hwnd, string title, int bitmap_id);

        /// <summary>
        /// The native code writes ANSI text into buffer. Size should be no larger than buffer's
        /// capacity so the native side stays within it, and the returned pointer comes back to the
        /// caller as is.
        /// </summary>
        [DllImport(mcdlgdll, EntryPoint = "MCDLG_CommandFileExt", CharSet = CharSet.Ansi)]
        public static extern IntPtr CommandFileExt(int type, Flags flags, StringBuilder buffer, int size);

        /// <summary>
        /// Private imports return a plain int code, which the matching public wrapper below casts
        /// to Error.
        /// </summary>
        [DllImport(mcdlgdll, CharSet = CharSet.Ansi)]
        private static extern int MCDLG_ConfigureAxis(IntPtr hwnd, short hCtlr, short axis, Flags flags, string title);

        [DllImport(mcdlgdll, EntryPoint = "MCDLG_ControllerDescEx", CharSet = CharSet.Ansi)]
        public static extern IntPtr ControllerDescEx(ControllerType type, Flags flags, StringBuilder buffer, int size);

        [DllImport(mcdlgdll, CharSet = CharSet.Ansi)]
        private static extern int MCDLG_ControllerInfo(IntPtr hwnd, short hCtlr, Flags flags, string title);

        [DllImport(mcdlgdll, CharSet = CharSet.Ansi)]
        private static extern int MCDLG_DownloadFile(IntPtr hwnd, short hCtlr, Flags flags, string filename);
        
        [DllImport(mcdlgdll, CharSet = CharSet.Ansi)]
        private static extern int MCDLG_Initialize();

        /// <summary>
        /// The [In, Out] attribute copies the array back after the call, so native writes into
        /// idarray reach the caller. Size should not exceed idarray.Length.
        /// </summary>
        [DllImport(mcdlgdll, CharSet = CharSet.Ansi)]
        private static extern int MCDLG_ListControllers([In, Out] short[] idarray, short size);

        [DllImport(mcdlgdll, EntryPoint = "MCDLG_ModuleDescEx", CharSet = CharSet.Ansi)]
        public static extern IntPtr ModuleDescEx(ModuleType type, Flags flags, StringBuilder buffer, int size);

        [DllImport(mcdlgdll, CharSet = CharSet.Ansi)]
        private static extern int MCDLG_RestoreAxis(short hCtlr, short axis, Flags flags, string privateinifile);

        [DllImport(mcdlgdll, CharSet = CharSet.Ansi)]
        private static extern int MCDLG_RestoreDigitalIO(short hCtlr, short startchannel, short endchannel, string privateinifile);

        [DllImport(mcdlgdll, CharSet = CharSet.Ansi)]
        private static extern int MCDLG_SaveAxis(short hCtlr, short axis, Flags flags, string privateinifile);

        [DllImport(mcdlgdll, CharSet = CharSet.Ansi)]
        private static extern int MCDLG_SaveDigitalIO(short hCtlr, short startchannel, short endchannel, string privateinifile);

        [DllImport(mcdlgdll, CharSet = CharSet.Ansi)]
        private static extern int MCDLG_Scaling(IntPtr hwnd, short hCtlr, short axis, Flags flags, string title);

        /// <summary>
        /// This returns a short controller ID rather than an Error code, so it bypasses
        /// ProcessException.
        /// </summary>
        [DllImport(mcdlgdll, EntryPoint = "MCDLG_SelectController", CharSet = CharSet.Ansi)]
        public static extern short SelectController(IntPtr hwnd, short CurrentID, Flags flags, string title);
        #endregion

        /// <summary>
        /// The native call receives controller.Handle, so a null controller throws
        /// NullReferenceException before any native call is made.
        /// </summary>
        public static Error ConfigureAxis(IntPtr hwnd, Mcapi controller, short axis, Flags flags, string title)
        {
            return ProcessException(MCDLG_ConfigureAxis(hwnd, controller.Handle, axis, flags, title));
        }

        public static Error ControllerInfo(IntPtr hwnd, Mcapi controller, Flags flags, string title)
        {
            return ProcessException(MCDLG_ControllerInfo(hwnd, controller.Handle, flags, title));
        }

        public static Error DownloadFile(IntPtr hwnd, Mcapi controller, Flags flags, string filename)
        {
            return ProcessException(MCDLG_DownloadFile(hwnd, controller.Handle, flags, filename));
        }

        /// <summary>
        /// The caller allocates idarray; it is filled in place and the native int result is
        /// returned as Error.
        /// </summary>
        public static Error ListControllers([In, Out] short[] idarray, short size)
        {
            return ProcessException(MCDLG_ListControllers(idarray, size));
        }

        public static Error RestoreAxis(Mcapi controller, short axis, Flags flags, string privateinifile)
        {
            return ProcessException(MCDLG_RestoreAxis(controller.Handle, axis, flags, privateinifile));
        }

        public static Error RestoreDigitalIO(Mcapi controller, short startchannel, short endchannel, string privateinifile)
        {
            return ProcessException(MCDLG_RestoreDigitalIO(controller.Handle, startchannel, endchannel, privateinifile));
        }

        public static Error SaveAxis(Mcapi controller, short axis, Flags flags, string privateinifile)
        {
            return ProcessException(MCDLG_SaveAxis(controller.Handle, axis, flags, privateinifile));
        }

        public static Error SaveDigitalIO(Mcapi controller, short startchannel, short endchannel, string privateinifile)
        {
            return ProcessException(MCDLG_SaveDigitalIO(controller.Handle, startchannel, endchannel, privateinifile));
        }

        public static Error Scaling(IntPtr hwnd, Mcapi controller, short axis, Flags flags, string title)
        {
            return ProcessException(MCDLG_Scaling(hwnd, controller.Handle, axis, flags, title));
        }

        /// <summary>
        /// This returns the code unchanged and throws nothing, so callers must check the returned
        /// Error themselves.
        /// </summary>
        private static Error ProcessException(Error error)
        {
            return error;
        }

        /// <summary>
        /// Every int-returning wrapper funnels through here. The int is cast directly to Error, so
        /// a value with no named member still passes through as a numeric Error.
        /// </summary>
        private static Error ProcessException(int error)
        {
            return ProcessException((Error)error);
        }
        
    }
}
