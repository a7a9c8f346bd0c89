/*
 * Registers a named window message and posts it to every top-level window, so any window that
 * handles WM_SHOWME can react to the request.
 */
using System;
using System.Runtime.InteropServices;

namespace RenraNix.Helpers
{
     public static class BroadcastHelper
     {
         public const int HWND_BROADCAST = 0xffff;
         /// <summary>
         /// The same string yields the same message id in every process.
         /// </summary>
         public static readonly int WM_SHOWME = RegisterWindowMessage("WM_SHOWME_GARLELIO");

         [DllImport("user32.dll", CharSet = CharSet.Auto)]
         static extern int RegisterWindowMessage(string message);
 
         [DllImport("user32.dll")]
         private static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
 
         public static void SendBringToFrontBroadcastMessage()
         {
             PostMessage((IntPtr)HWND_BROADCAST, WM_SHOWME, IntPtr.Zero, IntPtr.Zero);
         }
     }
}
