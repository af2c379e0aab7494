/*
 * Declares P/Invoke bindings to user32.dll for registering a window message by name and posting a
 * message to a window handle.
 */
using System;
using System.Runtime.InteropServices;

namespace CannonDeviceLib {
  public class User32 {
    [DllImport("user32.dll", EntryPoint = "RegisterWindowMessage")]
    public static extern uint RegisterWindowMessage(string lpString);
    [DllImport("user32.dll", EntryPoint = "PostMessage")]
    private static extern bool PostMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);
  }
}
