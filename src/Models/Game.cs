using System;

namespace DRATEREX.MVVM.Models
{
    /// <summary>
    /// One running game client.
    /// </summary>
    public class Game
    {
        public IntPtr MainWindowHandle { get; set; }

        public int ProcessId { get; set; }

        public string MainWindowTitle { get; set; }

        public IntPtr SubWindowHandle { get; set; }
    }
}
