using System.Runtime.InteropServices;
using IxraTix.Core.Interfaces;

namespace IxraTix.Windows.Services;

/// <summary>
/// Global low-level keyboard and mouse hooks. They live on a background thread that pumps
/// messages, as low-level hooks require; input is always passed on to the next hook, never
/// swallowed. Held keys are tracked by their Win32 code, mouse buttons as LButton to XButton2.
/// </summary>
public sealed class Win32InputHookService : IInputHookService
{
    private const int WH_KEYBOARD_LL = 13;
    private const int WH_MOUSE_LL = 14;
    private const int WM_KEYDOWN = 0x0100;
    private const int WM_KEYUP = 0x0101;
    private const int WM_SYSKEYDOWN = 0x0104;
    private const int WM_SYSKEYUP = 0x0105;
    private const int WM_LBUTTONDOWN = 0x0201;
    private const int WM_LBUTTONUP = 0x0202;
    private const int WM_RBUTTONDOWN = 0x0204;
    private const int WM_RBUTTONUP = 0x0205;
    private const int WM_MBUTTONDOWN = 0x0207;
    private const int WM_MBUTTONUP = 0x0208;
    private const int WM_XBUTTONDOWN = 0x020B;
    private const int WM_XBUTTONUP = 0x020C;
    private const uint WM_QUIT = 0x0012;

    /// <summary>
    /// Indexed by MouseButton's value.
    /// </summary>
    private static readonly VirtualKey[] MouseButtonKeys =
        { VirtualKey.LButton, VirtualKey.RButton, VirtualKey.MButton, VirtualKey.XButton1, VirtualKey.XButton2 };

    private readonly object _lock = new();
    private readonly HashSet<VirtualKey> _heldKeys = new();
    // The delegates are kept in fields so the garbage collector cannot free them while hooked.
    private readonly HookProc _keyboardProc;
    private readonly HookProc _mouseProc;
    private Thread? _hookThread;
    private uint _hookThreadId;
    private volatile bool _isEnabled;

    public event EventHandler<KeyEventArgs>? KeyDown;
    public event EventHandler<KeyEventArgs>? KeyUp;
    public event EventHandler<MouseEventArgs>? MouseDown;
    public event EventHandler<MouseEventArgs>? MouseUp;

    public bool IsEnabled => _isEnabled;

    public Win32InputHookService()
    {
        _keyboardProc = KeyboardHookCallback;
        _mouseProc = MouseHookCallback;
    }

    public void Start()
    {
        if (_hookThread != null) return;

        using var hooked = new ManualResetEventSlim();
        _hookThread = new Thread(() => RunHookThread(hooked)) { IsBackground = true, Name = "IxraTix input hooks" };
        _hookThread.Start();
        hooked.Wait();
    }

    public void Stop()
    {
        var thread = _hookThread;
        if (thread == null) return;

        // WM_QUIT ends the message loop, which then removes the hooks.
        PostThreadMessage(_hookThreadId, WM_QUIT, 0, 0);
        thread.Join();
        _hookThread = null;
    }

    public void Dispose() => Stop();

    public HashSet<VirtualKey> GetCurrentlyHeldKeys()
    {
        lock (_lock) { return new HashSet<VirtualKey>(_heldKeys); }
    }

    private void RunHookThread(ManualResetEventSlim hooked)
    {
        _hookThreadId = GetCurrentThreadId();
        var module = GetModuleHandle(null);
        var keyboardHook = SetWindowsHookEx(WH_KEYBOARD_LL, _keyboardProc, module, 0);
        var mouseHook = SetWindowsHookEx(WH_MOUSE_LL, _mouseProc, module, 0);
        _isEnabled = keyboardHook != 0 || mouseHook != 0;
        hooked.Set();

        // Low-level hook callbacks run inside this thread's message loop.
        while (GetMessage(out _, 0, 0, 0) > 0)
        {
        }

        if (keyboardHook != 0) UnhookWindowsHookEx(keyboardHook);
        if (mouseHook != 0) UnhookWindowsHookEx(mouseHook);
        _isEnabled = false;
        lock (_lock) { _heldKeys.Clear(); }
    }

    private nint KeyboardHookCallback(int nCode, nint wParam, nint lParam)
    {
        if (nCode >= 0)
        {
            var key = (VirtualKey)Marshal.PtrToStructure<KeyboardHookData>(lParam).VirtualKeyCode;
            switch ((int)wParam)
            {
                case WM_KEYDOWN or WM_SYSKEYDOWN:
                    bool isRepeat;
                    lock (_lock) { isRepeat = !_heldKeys.Add(key); }
                    KeyDown?.Invoke(this, new KeyEventArgs { Key = key, IsRepeat = isRepeat });
                    break;
                case WM_KEYUP or WM_SYSKEYUP:
                    lock (_lock) { _heldKeys.Remove(key); }
                    KeyUp?.Invoke(this, new KeyEventArgs { Key = key });
                    break;
            }
        }

        return CallNextHookEx(0, nCode, wParam, lParam);
    }

    private nint MouseHookCallback(int nCode, nint wParam, nint lParam)
    {
        if (nCode >= 0)
        {
            var data = Marshal.PtrToStructure<MouseHookData>(lParam);
            // For the X buttons, the high word of MouseData says which one: 1 or 2.
            var xButton = (data.MouseData >> 16) == 2 ? MouseButton.XButton2 : MouseButton.XButton1;
            (MouseButton Button, bool IsDown)? change = (int)wParam switch
            {
                WM_LBUTTONDOWN => (MouseButton.Left, true),
                WM_LBUTTONUP => (MouseButton.Left, false),
                WM_RBUTTONDOWN => (MouseButton.Right, true),
                WM_RBUTTONUP => (MouseButton.Right, false),
                WM_MBUTTONDOWN => (MouseButton.Middle, true),
                WM_MBUTTONUP => (MouseButton.Middle, false),
                WM_XBUTTONDOWN => (xButton, true),
                WM_XBUTTONUP => (xButton, false),
                _ => null
            };

            if (change is var (button, isDown))
            {
                var args = new MouseEventArgs { Button = button, X = data.X, Y = data.Y };
                lock (_lock)
                {
                    if (isDown) _heldKeys.Add(MouseButtonKeys[(int)button]);
                    else _heldKeys.Remove(MouseButtonKeys[(int)button]);
                }
                (isDown ? MouseDown : MouseUp)?.Invoke(this, args);
            }
        }

        return CallNextHookEx(0, nCode, wParam, lParam);
    }

    private delegate nint HookProc(int nCode, nint wParam, nint lParam);

    /// <summary>
    /// KBDLLHOOKSTRUCT.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct KeyboardHookData
    {
        public uint VirtualKeyCode;
        public uint ScanCode;
        public uint Flags;
        public uint Time;
        public nint ExtraInfo;
    }

    /// <summary>
    /// MSLLHOOKSTRUCT.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct MouseHookData
    {
        public int X;
        public int Y;
        public uint MouseData;
        public uint Flags;
        public uint Time;
        public nint ExtraInfo;
    }

    /// <summary>
    /// MSG; its contents are not read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct Message
    {
        public nint Window;
        public uint Id;
        public nint WParam;
        public nint LParam;
        public uint Time;
        public int X;
        public int Y;
        public uint Private;
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern nint SetWindowsHookEx(int idHook, HookProc lpfn, nint hMod, uint dwThreadId);

    [DllImport("user32.dll")]
    private static extern bool UnhookWindowsHookEx(nint hhk);

    [DllImport("user32.dll")]
    private static extern nint CallNextHookEx(nint hhk, int nCode, nint wParam, nint lParam);

    [DllImport("user32.dll")]
    private static extern int GetMessage(out Message lpMsg, nint hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

    [DllImport("user32.dll")]
    private static extern bool PostThreadMessage(uint idThread, uint msg, nint wParam, nint lParam);

    [DllImport("kernel32.dll")]
    private static extern uint GetCurrentThreadId();

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern nint GetModuleHandle(string? lpModuleName);
}
