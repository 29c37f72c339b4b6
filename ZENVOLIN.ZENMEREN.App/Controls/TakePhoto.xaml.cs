/*
 * Camera dialog that lists video capture devices once it has rendered, starts the saved device or
 * else the first one, and keeps the preview scaled to fit its frame. The shot button returns the
 * current frame as PNG bytes in Tag and closes with DialogResult true. Each selection change saves
 * the device path to the "camera_path" setting, and the next opening reads it back.
 */
using ZENVOLIN.ZENMEREN.App.Capture;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZENVOLIN.ZENMEREN.App.Controls
{
    /// <summary>
    /// Логика взаимодействия для TakePhoto.xaml
    /// </summary>
    public partial class TakePhoto
    {
        public TakePhoto()
        {
            InitializeComponent();
            // Without a main window, the dialog keeps its XAML size instead of matching the main
            // window.
            if (Application.Current.MainWindow == null)
            {
                return;
            }

            Width = Application.Current.MainWindow.Width;
            Height = Application.Current.MainWindow.Height;
        }

        private void btnShot_Click(object sender, RoutedEventArgs e)
        {
            using var img = webCameraControl.GetCurrentImage();
            var ms = new MemoryStream();
            img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            // Callers read the PNG bytes from Tag after ShowDialog returns true.
            Tag = ms.ToArray();

            DialogResult = true;
            Close();
        }

        private void DoResize()
        {
            // One scale factor for both axes keeps the aspect ratio. For a 1280x720 video in an
            // 802x602 frame, w = 1280/800 = 1.6 and h = 720/600 = 1.2, so d = 1.6 gives 800x450,
            // which fits.
            double h = webCameraControl.VideoSize.Height / (VideoFrameBorder.ActualHeight - 2);
            double w = webCameraControl.VideoSize.Width / (VideoFrameBorder.ActualWidth - 2);

            double d = Math.Max(h, w);

            webCameraControl.Width = webCameraControl.VideoSize.Width / d;
            webCameraControl.Height = webCameraControl.VideoSize.Height / d;
        }

        private void SelectCam(WebCameraId cam)
        {

            if (cam != null)
            {
                webCameraControl.StartCapture(cam);
            }
            DoResize();
        }

        private void DoOnContentRendered(object sender, EventArgs e)
        {
            var cams = webCameraControl.GetVideoCaptureDevices().ToArray();
            if (cams.Length < 1)
            {
                btnShot.Content = "Устройства видеозахвата не найдены";
                btnShot.IsEnabled = false;
                return;
            }

            var cam = cams.FirstOrDefault();
            var selectedCam = App.Settings.GetValue("camera_path");
            if (!string.IsNullOrEmpty(selectedCam))
            {
                // A saved path that matches no current device falls back to the first one.
                cam = cams.FirstOrDefault(x => x.DevicePath == selectedCam) ?? cam;
            }

            cbCamera.ItemsSource = cams;
            cbCamera.SelectedItem = cam;
            SelectCam(cam);
        }

        private void DoOnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            DoResize();
        }

        private void cbCamera_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cam = cbCamera.SelectedItem as WebCameraId;
            SelectCam(cam);
            App.Settings.SetValue("camera_path", cam == null ? "" : cam.DevicePath);
        }
    }
}
