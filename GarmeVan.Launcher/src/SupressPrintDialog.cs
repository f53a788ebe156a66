/*
 * Installs the native print-dialog hook on construction and removes it in Dispose, so the hook
 * lasts exactly as long as the object. MainApp creates one only when the print setting asks for it
 * and disposes it in CleanUp.
 */
using System;
using System.Runtime.InteropServices;

namespace GarmeVan.Launcher
{
    /// <summary>
    /// Wrapper for the unmanaged print dialog suppression hooks.
    /// </summary>
    internal class SupressPrintDialog : IDisposable
    {
        [DllImport("GarmeVan.SupressDialogs.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Hook();

        [DllImport("GarmeVan.SupressDialogs.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Unhook();

        public SupressPrintDialog()
        {
            Hook();
        }

        public void Dispose()
        {
            Unhook();
        }
    }
}
