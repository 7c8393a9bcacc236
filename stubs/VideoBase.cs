// Stand-in for the DORTATEC map client ("GisMap"): VideoBase, a camera's video channel as the
// host's video system reaches it. The device is not rebuilt: its name is held in DeviceVideoName.
using System;
using System.Windows.Forms;

namespace DORTATEC
{
    public class VideoBase
    {
        public string VideoName = "";
        public string DeviceVideoName = "";

        // A plain playback window, its start time the given minutes before now.
        public virtual void ShowRecordForm(int minutes)
        {
            Form form = new Form { Text = VideoName };
            form.Controls.Add(new DateTimePicker
            {
                Format = DateTimePickerFormat.Custom,
                CustomFormat = "yyyy-MM-dd HH:mm:ss",
                Value = DateTime.Now.AddMinutes(-minutes),
                Dock = DockStyle.Top
            });
            form.Show();
        }

        public virtual bool UpLoadVideoName()
        {
            if (VideoName == "")
            {
                return false;
            }
            DeviceVideoName = VideoName;
            return true;
        }

        public virtual bool DownLoadVideoName()
        {
            if (DeviceVideoName == "")
            {
                return false;
            }
            VideoName = DeviceVideoName;
            return true;
        }
    }
}
