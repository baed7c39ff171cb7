using DevExpress.Mvvm;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using DRATEREX.Helpers;

namespace DRATEREX.MVVM.Services
{
    /// <summary>
    /// Holds the latest capture of the selected game window's client area.
    /// </summary>
    public class ScreenCaptureService(GameService gameService) : BindableBase
    {
        private readonly GameService _gameService = gameService;

        private Bitmap _Picture = new Bitmap(1280, 720);

        public Bitmap Picture
        {
            get => _Picture;
            set
            {
                if (Equals(_Picture, value)) return;
                _Picture = value;
                RaisePropertyChanged(nameof(Picture));
            }
        }

        /// <summary>
        /// Captures the client area of the selected game window. Without a selected window the
        /// current Picture stays.
        /// </summary>
        public void UpdatePicture()
        {
            IntPtr hWnd = _gameService.SelectedGame.MainWindowHandle;
            if (hWnd == IntPtr.Zero) return;

            WindowResizer.GetClientRect(hWnd, out WindowResizer.RECT rect);
            var bitmap = new Bitmap(rect.Right - rect.Left, rect.Bottom - rect.Top, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                IntPtr hdc = graphics.GetHdc();
                PrintWindow(hWnd, hdc, PW_CLIENTONLY | PW_RENDERFULLCONTENT);
                graphics.ReleaseHdc(hdc);
            }

            var old = Picture;
            Picture = bitmap;
            old.Dispose();
        }

        #region P/Invoke Declarations

        private const uint PW_CLIENTONLY = 0x1;
        private const uint PW_RENDERFULLCONTENT = 0x2;

        [DllImport("user32.dll")]
        private static extern bool PrintWindow(IntPtr hWnd, IntPtr hdcBlt, uint nFlags);

        #endregion
    }
}
