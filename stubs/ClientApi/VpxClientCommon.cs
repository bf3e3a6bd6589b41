// Stand-in for the desktop client program's libraries: common helpers (namespaces VpxClientCommon,
// VpxClientCommon.Localization, VirtualInfrastructure), written only from
// what the plug-in calls. Not the client's code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace VpxClientCommon
{
    /// <summary>Shows a horizontal film strip (NumFrames frames of FrameWidth pixels), one frame
    /// every TimerInterval ms while started.</summary>
    public class ImageAnimator : Control
    {
        private readonly Timer _timer = new Timer();
        private int _frame;

        public ImageAnimator()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
            FrameWidth = 16;
            NumFrames = 1;
            TimerInterval = 100;
            _timer.Tick += delegate
            {
                _frame = NumFrames > 0 ? (_frame + 1) % NumFrames : 0;
                Invalidate();
            };
        }

        public Image Image { get; set; }
        public int FrameWidth { get; set; }
        public int NumFrames { get; set; }
        public int TimerInterval { get; set; }
        /// <summary>Kept for the callers; has no effect here.</summary>
        public int DitherOffset { get; set; }

        public void Start()
        {
            _timer.Interval = Math.Max(1, TimerInterval);
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
            _frame = 0;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Image == null || FrameWidth <= 0) return;
            Rectangle src = new Rectangle(_frame * FrameWidth, 0, FrameWidth, Image.Height);
            e.Graphics.DrawImage(Image, new Rectangle(0, 0, FrameWidth, Image.Height), src, GraphicsUnit.Pixel);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _timer.Dispose();
            base.Dispose(disposing);
        }
    }
}

namespace VpxClientCommon.Localization
{
    /// <summary>The client's shared images, here blank placeholders of the right size.</summary>
    public static class Resource
    {
        private static readonly Dictionary<string, Image> _images = new Dictionary<string, Image>();

        /// <summary>The image for a key the plug-in uses, or null for any other key.</summary>
        public static Image GetImage(string key)
        {
            lock (_images)
            {
                Image img;
                if (key == null) return null;
                if (_images.TryGetValue(key, out img)) return img;
                switch (key)
                {
                    case "icons/status-unknown":
                    case "icons/status-green":
                    case "icons/status-yellow":
                    case "icons/info":
                        img = new Bitmap(16, 16);
                        break;
                    case "misc/wait2":
                        img = new Bitmap(7 * 16, 16); // 7 frames of 16 px
                        break;
                    default:
                        return null;
                }
                _images[key] = img;
                return img;
            }
        }
    }
}

namespace VirtualInfrastructure
{
    /// <summary>An inventory object as the client's view container exposes it.</summary>
    public class ManagedObject
    {
        public string WsdlTypeName { get; set; }
        public string Id { get; set; }
    }
}
