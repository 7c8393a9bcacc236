/*
 * Xunit tests that drive the IPCameraJY plug-in through the stub host. Make builds each camera
 * from a one-row DataTable, initializes it and right-clicks it, so its menu is built from whatever
 * rights are present at that moment. Results are read from the console writers captured below and
 * from the static RightManager and VideoManager registries. Tests run one at a time because they
 * share those statics and Console. OnModal acts on dialogs that block the click that opens them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using DORTATEC;
using DORTATEC.Integration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class IPCameraJYTests
{
    /// <summary>
    /// Exposes the protected imagePath, so tests can see which icon a status event chose.
    /// </summary>
    class Camera : IPCameraJY
    {
        public Camera(DataRow row) : base(row) { }
        public string Icon => imagePath;
    }

    /// <summary>
    /// Records the minutes handed to ShowRecordForm instead of opening a playback window.
    /// </summary>
    class Video : VideoBase
    {
        public List<int> Shown = new List<int>();
        public override void ShowRecordForm(int minutes) => Shown.Add(minutes);
    }

    static readonly string[] Keys = { "EBRAND", "EUSER", "EPASS", "ESURL", "EPORT" };
    /// <summary>
    /// PublicMessage writes to Console.Out and ErrorsAccess writes to Console.Error, so these two
    /// writers capture the camera's outgoing messages and its logged exceptions.
    /// </summary>
    readonly StringWriter output = new StringWriter(), errors = new StringWriter();

    /// <summary>
    /// Runs before each test, giving every test empty rights, an empty video registry and fresh
    /// output buffers.
    /// </summary>
    public IPCameraJYTests()
    {
        Console.SetOut(output);
        Console.SetError(errors);
        RightManager.ArrayFuncation.Clear();
        VideoManager.HashVideoDevice.Clear();
    }

    /// <summary>
    /// Rights are added before OnRClick, because the menu items are created or shown according to
    /// the rights present at the time of the click.
    /// </summary>
    static Camera Make(string address = "127.0.0.1", params string[] rights)
    {
        RightManager.ArrayFuncation.AddRange(rights);
        DataTable table = new DataTable();
        foreach (string column in "ID MC KW JK TP tag1 tag2 tag3 tag4 tag5".Split(' '))
        {
            table.Columns.Add(column);
        }
        // The values follow the column order. tag1 to tag5 hold the five encoder keys in the order
        // of Keys, which is the order the first test reads them back.
        Camera camera = new Camera(table.Rows.Add("cam-1", "大门", address, "JY", "Images/IPCameraJY_Normal.gif",
            "JY", "admin", "secret", "/live", "8000"));
        camera.Initialize();
        camera.OnRClick(EventArgs.Empty);
        return camera;
    }

    // Runs the action on the modal window that the next call opens.
    static void OnModal(Action<Form> action)
    {
        // A Forms timer ticks on the UI thread, and the modal dialog's message loop keeps it
        // running. Stopping it first makes the action run only once, on the newest open form.
        Timer timer = new Timer { Interval = 200 };
        timer.Tick += (sender, e) =>
        {
            timer.Stop();
            action(Application.OpenForms[Application.OpenForms.Count - 1]);
        };
        timer.Start();
    }

    static string ClickAndReadMessage(ToolStripItem item)
    {
        string text = null;
        OnModal(box =>
        {
            // Reads the box's non-public msgbox_text field by reflection. Closing the box lets
            // PerformClick return, so text is already set when it is returned.
            text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            box.Close();
        });
        item.PerformClick();
        return text;
    }

    static XmlNode Event(string attributes)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml("<Event " + attributes + " />");
        return doc.DocumentElement;
    }

    [Fact]
    public void LoadsEncoderSettingsAndIconFromItsRow()
    {
        Camera camera = Make();
        // EHOST gives back the row's KW address, and ECHAN gives "1".
        Assert.Equal(new[] { "JY", "admin", "secret", "/live", "8000", "127.0.0.1", "1" },
            Keys.Concat(new[] { "EHOST", "ECHAN" }).Select(camera.GetString));
        Assert.NotNull(camera.imageContainer.Image);
        // Before any event the refresh time is empty, so the description ends right after the
        // label.
        Assert.EndsWith("设备状态：正常；\n刷新时刻：", camera.GetDescription());
    }

    [Fact]
    public void DoubleClickPlaysTheVideo()
    {
        Make().OnDoubleClick(EventArgs.Empty);
        // A double click sends a PlayVideo message for the row's ID through PublicMessage.
        Assert.Equal("<message from=\"GisMap\" to=\"DORTATECSingleTV\" command=\"PlayVideo\" id=\"cam-1\" para=\"视频\"></message>",
            output.ToString().Trim());
    }

    [Theory]
    [InlineData("127.0.0.1", "127.0.0.2")]
    [InlineData("127.0.1.255", "127.0.2.0")]
    [InlineData("camera", "camera")]
    public void CloneTakesTheNextAddress(string address, string next)
    {
        DataRow row = Make(address).GetColoneInfo();
        Assert.NotEqual("cam-1", row["ID"]);
        Assert.Equal(next, row["KW"]);
        Assert.Equal(address == next, errors.ToString().Contains("FormatException"));
    }

    [Fact]
    public void SetsEncoderSettingsDirectlyAndThroughTheSetDialog()
    {
        // The 设备配置 right is required here, because without a setup right menuItemSetPara is null.
        Camera camera = Make("127.0.0.1", "设备配置");
        foreach (string key in Keys)
        {
            camera.SetString(key, key + "!");
            Assert.Equal(key + "!", camera.GetString(key));
        }
        // Registered before the click opens the dialog. Only EUSER is edited. The other boxes
        // start from GetString, so on OK they write back the values set above, and EPASS stays
        // "EPASS!".
        OnModal(form =>
        {
            form.Controls.Find("EUSER", true)[0].Text = "operator";
            ((Button)form.AcceptButton).PerformClick();
        });
        camera.menuItemSetPara.PerformClick();
        Assert.Equal("operator", camera.GetString("EUSER"));
        Assert.Equal("EPASS!", camera.GetString("EPASS"));
    }

    [Theory]
    [InlineData("布防")]
    [InlineData("撤防")]
    public void ArmsAndDisarms(string command)
    {
        // Arming and disarming arrive as SetString commands. Each sends a controldevice message
        // carrying the camera's address and its interface name, JY.
        Make().SetString(command, "");
        Assert.Equal("<Message name=\"controldevice\" from=\"\" to=\"\" addresscode=\"127.0.0.1\" command=\"" + command
            + "\" tag=\"\" interfacename=\"JY\"></Message>", output.ToString().Trim());
    }

    [Theory]
    [InlineData(false, false)]
    [InlineData(true, true, "录像管理", "设备配置")]
    [InlineData(false, true, "设备设置")]
    public void RightClickMenuFollowsTheRights(bool playBack, bool setUp, params string[] rights)
    {
        // With no rights, neither playback nor setup is offered. 录像管理 turns on playback, and 设备配置
        // or 设备设置 turns on setup.
        Camera camera = Make("127.0.0.1", rights);
        // The playback item always exists and only its Available flag follows the right, while the
        // setup items stay null without a setup right.
        Assert.Equal(playBack, camera.menuItemPlayBack.Available);
        Assert.Equal(setUp, camera.menuItemSetPara != null);
        Assert.Equal(setUp, camera.menuItemSynDeviceName != null);
    }

    [Fact]
    public void PlayBackOpensTheRegisteredVideo()
    {
        Video video = new Video();
        Camera camera = Make("127.0.0.1", "录像管理");
        Action clickEach = () =>
        {
            foreach (ToolStripItem item in camera.menuItemPlayBack.DropDownItems)
            {
                item.PerformClick();
            }
        };
        // The registry is keyed by the row's ID, so a video under another ID gets no calls.
        VideoManager.HashVideoDevice["cam-2"] = video;
        clickEach();
        Assert.Empty(video.Shown);
        VideoManager.HashVideoDevice["cam-1"] = video;
        clickEach();
        // The four playback entries, in menu order, ask for 1, 3, 5 and 0 minutes.
        Assert.Equal(new[] { 1, 3, 5, 0 }, video.Shown);
    }

    [Fact]
    public void SyncsNamesThroughTheRegisteredVideo()
    {
        VideoBase video = new VideoBase { VideoName = "大门" };
        VideoManager.HashVideoDevice["cam-1"] = video;
        Camera camera = Make("127.0.0.1", "设备配置");
        // Upload copies VideoName into DeviceVideoName.
        Assert.Equal("同步成功！", ClickAndReadMessage(camera.menuItemUpLoadDeviceName));
        video.VideoName = "";
        // Download copies DeviceVideoName, still "大门", back into the cleared VideoName.
        Assert.Equal("同步成功！", ClickAndReadMessage(camera.menuItemDownLoadDeviceName));
        Assert.Equal("大门", video.VideoName);
        video.DeviceVideoName = "";
        // An empty DeviceVideoName makes DownLoadVideoName return false, which shows the failure
        // text.
        Assert.Equal("同步失败！", ClickAndReadMessage(camera.menuItemDownLoadDeviceName));
    }

    [Theory]
    [InlineData("掉线")]
    [InlineData("故障")]
    [InlineData("录像异常")]
    [InlineData("视频丢失")]
    [InlineData("用户名密码错误")]
    public void StatusEventsTurnTheIconToAlarmAndBack(string state)
    {
        Camera camera = Make();
        // Each of the five fault states switches the icon to the alarm image and puts the state
        // and time into the description. 正常 then restores the normal icon.
        Assert.True(camera.ProcessEvent(Event("eventname=\"状态\" addresscode=\"127.0.0.1\" tag=\"" + state + "\" time=\"10:00\"")));
        Assert.Equal("Images/IPCameraJY_Alarm.gif", camera.Icon);
        Assert.EndsWith("设备状态：" + state + "；\n刷新时刻：10:00", camera.GetDescription());
        Assert.True(camera.ProcessEvent(Event("eventname=\"状态\" addresscode=\"127.0.0.1\" tag=\"正常\" time=\"10:05\"")));
        Assert.Equal("Images/IPCameraJY_Normal.gif", camera.Icon);
    }

    [Fact]
    public void EventsForAnotherAddressOrWithoutANameChangeNothing()
    {
        Camera camera = Make();
        // A different address is not this camera's, so the event is refused.
        Assert.False(camera.ProcessEvent(Event("eventname=\"状态\" addresscode=\"127.0.0.9\" tag=\"掉线\" time=\"10:00\"")));
        // The address matches, so the event is accepted, but without an eventname nothing changes
        // and a NullReferenceException is logged.
        Assert.True(camera.ProcessEvent(Event("addresscode=\"127.0.0.1\" tag=\"掉线\"")));
        Assert.Equal("Images/IPCameraJY_Normal.gif", camera.Icon);
        Assert.EndsWith("设备状态：正常；\n刷新时刻：", camera.GetDescription());
        Assert.Contains("NullReferenceException", errors.ToString());
    }
}
