// The start: does the DORTATEC map client's part for the IPCameraJY plug-in, and no more.
// Arguments: the devices file, then the function names that the user may use.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using DORTATEC;
using DORTATEC.Integration;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        // Arguments after the devices file are function names the user may use; they go in before
        // any device is built.
        RightManager.ArrayFuncation.AddRange(args.Skip(1).ToArray());
        DataSet data = new DataSet();
        data.ReadXml(args[0]);

        Form map = new Form { Text = "GisMap", Width = 480, Height = 240 };
        FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
        map.Controls.Add(panel);
        List<IPCameraJY> devices = new List<IPCameraJY>();
        foreach (DataRow row in data.Tables[0].Rows)
        {
            IPCameraJY device = new IPCameraJY(row);
            device.Initialize();
            // Keyed by the row's ID, which the camera uses to find its video for playback and name
            // sync.
            VideoManager.HashVideoDevice[row["ID"].ToString()] = new VideoBase { VideoName = row["MC"].ToString() };
            panel.Controls.Add(device.imageContainer);
            devices.Add(device);
        }

        // Started on Load, once the window handle that BeginInvoke needs exists; as a background
        // thread it does not hold the process open.
        map.Load += (sender, e) => new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Copied per line so each queued call keeps its own message, not the shared loop
                // variable.
                string message = line;
                map.BeginInvoke((Action)(() => HandOn(message, devices)));
            }
        }) { IsBackground = true }.Start();
        Application.Run(map);
    }

    // Hands one event message to every device; a line that is not XML goes to the error log.
    static void HandOn(string line, List<IPCameraJY> devices)
    {
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(line);
            foreach (IPCameraJY device in devices)
            {
                device.ProcessEvent(doc.DocumentElement);
            }
        }
        catch (XmlException ex)
        {
            ErrorsAccess.Write(ex);
        }
    }
}
