// Stand-in for the web camera capture control that TakePhoto shows: there is no camera here.
// It offers one device whose frame it draws itself (a gradient and the time), so a shot is a real
// picture that TakePhoto saves as PNG.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace ZENVOLIN.ZENMEREN.App.Capture;

public class WebCameraId
{
    public WebCameraId(string name, string devicePath)
    {
        Name = name;
        DevicePath = devicePath;
    }

    public string Name { get; }

    public string DevicePath { get; }

    public override string ToString() => Name;
}

public class WebCameraControl : System.Windows.Controls.Image
{
    public Size VideoSize { get; } = new(640, 480);

    public IEnumerable<WebCameraId> GetVideoCaptureDevices() =>
        new[] { new WebCameraId("Камера-заглушка", "stub-camera-0") };

    public void StartCapture(WebCameraId camera)
    {
        using var frame = GetCurrentImage();
        using var png = new MemoryStream();
        frame.Save(png, ImageFormat.Png);
        png.Position = 0;
        Source = BitmapFrame.Create(png, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
    }

    public Bitmap GetCurrentImage()
    {
        var frame = new Bitmap(VideoSize.Width, VideoSize.Height);
        using var graphics = Graphics.FromImage(frame);
        using var background = new LinearGradientBrush(new Rectangle(Point.Empty, VideoSize),
            Color.SteelBlue, Color.WhiteSmoke, 45f);
        graphics.FillRectangle(background, 0, 0, VideoSize.Width, VideoSize.Height);
        using var font = new Font(FontFamily.GenericSansSerif, 28);
        graphics.DrawString(DateTime.Now.ToString("HH:mm:ss.f"), font, Brushes.Black, 20, 20);
        return frame;
    }
}
