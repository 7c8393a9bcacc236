/*
 * Represents one IP camera on a map display and keeps its encoder connection settings, its status
 * and its icon in step with events and user actions. InitData reads the settings from the device
 * row, builds the XML command that a double-click sends to the client, and sets the first icon.
 * ProcessEvent takes status events into state2, and ChangeImage picks an alarm or normal icon from
 * that field. The right-click menu is built lazily and hands playback and name-sync work to the
 * VideoBase registered under the same deviceGuid in VideoManager.HashVideoDevice. GetString and
 * SetString give other code keyed access to the encoder settings and the arm and disarm commands.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using System.Xml;
using DORTATEC;

namespace DORTATEC.Integration
{
    public class IPCameraJY : DeviceBase
    {
        #region 变量

        /// <summary>
        /// Play-video command built once in InitData and sent on each double-click; it stays null
        /// until InitData succeeds.
        /// </summary>
        private XmlNode commandNode = null;

        /// <summary>
        /// Lazily created right-click menu items; a null value means the item has not been built
        /// yet, and OnRClick uses that as its guard.
        /// </summary>
        public ToolStripMenuItem menuItemPlayBack = null;
        public ToolStripMenuItem menuItemPlayBack1m, menuItemPlayBack3m, menuItemPlayBack5m, menuItemPlayBackmm = null;

        public ToolStripMenuItem menuItemSynDeviceName = null;
        public ToolStripMenuItem menuItemDownLoadDeviceName, menuItemUpLoadDeviceName = null;
        public ToolStripMenuItem menuItemSetPara = null;

        #endregion


        #region 初始化

        public IPCameraJY()
            : base()
        {
        }

        public IPCameraJY(DataRow row)
            : base(row)
        {

        }
        #endregion

        #region 通用方法
        public override bool Initialize()
        {
            base.Initialize();
            return true;
        }

        public override void OnDoubleClick(EventArgs e)
        {
            try
            {
                // The command is sent before the base handler runs; if sending throws, the base
                // double-click handling is skipped and the error is only logged.
                PublicMessage.CallClientMain(commandNode);
                base.OnDoubleClick(e);
            }
            catch (Exception ex)
            {
                ErrorsAccess.Write(ex);
            }
        }

        /// <summary>
        /// Adds to the base clone row a "KW" value that CommonTools.GetNextIP derives from this
        /// camera's addressCode; if that step throws, the base row is returned without it.
        /// </summary>
        public override DataRow GetColoneInfo()
        {
            DataRow row = base.GetColoneInfo();

            try
            {
                row["KW"] = CommonTools.GetNextIP(addressCode);
                return row;
            }
            catch (Exception ex)
            {
                ErrorsAccess.Write(ex);
                return row;
            }
        }
        #endregion

        #region 编码参数相关方法

        /// <summary>
        /// Encoder settings loaded from the row's tag1 to tag5 columns and exposed through
        /// GetString and SetString by the keys EBRAND, EUSER, EPASS, ESURL and EPORT.
        /// </summary>
        private string encodeBrand = "";
        private string encodeUser = "";
        private string encodePass = "";
        private string encodeSURL = "";
        private string encodePort = "";

        protected override bool InitData()
        {
            try
            {
                // Base initialisation must succeed first, because dataRow, deviceGuid and the
                // image paths used below come from it.
                if (!base.InitData())
                {
                    return false;
                }

                encodeBrand = dataRow["tag1"].ToString();
                encodeUser = dataRow["tag2"].ToString();
                encodePass = dataRow["tag3"].ToString();
                encodeSURL = dataRow["tag4"].ToString();
                encodePort = dataRow["tag5"].ToString();

                XmlDocument doc = new XmlDocument();
                // deviceGuid is put straight into the id attribute, so a value that is not valid
                // inside an XML attribute makes LoadXml throw; InitData then logs the error and
                // returns false.
                doc.LoadXml("<message from = \"GisMap\" to = \"DORTATECSingleTV\" command = \"PlayVideo\" id = \"" + deviceGuid + "\" para = \"视频\"></message>");
                commandNode = doc.DocumentElement;

                // An empty status is set to "正常", which matches none of ChangeImage's alarm
                // keywords, so a new camera starts with the normal icon.
                if (state2 == "")
                {
                    state2 = "正常";
                }
                // The argument is ignored, because ChangeImage reads state2 itself.
                ChangeImage("");

                return true;
            }
            catch (Exception ex)
            {
                ErrorsAccess.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the setting for a known key: EHOST maps to addressCode and ECHAN is always "1".
        /// Any other key, including null, falls through and returns "".
        /// </summary>
        public override string GetString(string strName)
        {
            try
            {
                if (strName == "EBRAND")
                {
                    return encodeBrand;
                }
                else if (strName == "EUSER")
                {
                    return encodeUser;
                }
                else if (strName == "EPASS")
                {
                    return encodePass;
                }
                else if (strName == "ESURL")
                {
                    return encodeSURL;
                }
                else if (strName == "EPORT")
                {
                    return encodePort;
                }
                else if (strName == "EHOST")
                {
                    return addressCode;
                }
                else if (strName == "ECHAN")
                {
                    return "1";
                }
            }
            catch (Exception ex)
            {
                ErrorsAccess.Write(ex);
            }

            return "";
        }

        /// <summary>
        /// The five encoder keys overwrite the cached values only and do not write back to dataRow.
        /// "布防" and "撤防" are commands rather than values, so strValue is ignored for them. Unknown
        /// keys are dropped silently.
        /// </summary>
        public override void SetString(string strName, string strValue)
        {
            try
            {
                if (strName == "EBRAND")
                {
                    encodeBrand = strValue;
                }
                else if (strName == "EUSER")
                {
                    encodeUser = strValue;
                }
                else if (strName == "EPASS")
                {
                    encodePass = strValue;
                }
                else if (strName == "ESURL")
                {
                    encodeSURL = strValue;
                }
                else if (strName == "EPORT")
                {
                    encodePort = strValue;
                }
                else if (strName == "布防" || strName == "撤防")
                {
                    ControlDevice(strName);
                }
            }
            catch (Exception ex)
            {
                ErrorsAccess.Write(ex);
            }
        }

        /// <summary>
        /// Sends a controldevice message that carries this camera's addressCode and interfaceName
        /// and uses the command text as given.
        /// </summary>
        private void ControlDevice(string strCommand)
        {
            try
            {
                string strMessage = "<Message name=\"controldevice\" from=\"\" to=\"\" addresscode=\"" + addressCode
                    + "\" command=\"" + strCommand + "\" tag=\"\" interfacename=\"" + interfaceName + "\"></Message>";
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(strMessage);

                PublicMessage.CallClientMain(doc.DocumentElement);
                // state1 is only updated after the message was built and sent without an
                // exception, so a failed send leaves the previous value.
                state1 = strCommand;
            }
            catch (Exception ex)
            {
                ErrorsAccess.Write(ex);
            }
        }
        #endregion

        #region 响应右键菜单
        public override void OnRClick(EventArgs e)
        {
            try
            {
                // Base handling runs first so contextMenuDevice can be created or filled there; it
                // is only created here if it is still null.
                base.OnRClick(e);

                if (contextMenuDevice == null)
                {
                    contextMenuDevice = new ContextMenuStrip();
                }

                // The playback submenu is built on the first right-click only; later clicks reuse
                // it and just refresh its visibility.
                if (menuItemPlayBack == null)
                {
                    menuItemPlayBack = new ToolStripMenuItem("回查录像");
                    contextMenuDevice.Items.Add(menuItemPlayBack);

                    menuItemPlayBack1m = new ToolStripMenuItem("1分钟前");
                    menuItemPlayBack1m.Click += new EventHandler(menuItemPlayBackm_Click);
                    menuItemPlayBack.DropDownItems.Add(menuItemPlayBack1m);

                    menuItemPlayBack3m = new ToolStripMenuItem("3分钟前");
                    menuItemPlayBack3m.Click += new EventHandler(menuItemPlayBackm_Click);
                    menuItemPlayBack.DropDownItems.Add(menuItemPlayBack3m);

                    menuItemPlayBack5m = new ToolStripMenuItem("5分钟前");
                    menuItemPlayBack5m.Click += new EventHandler(menuItemPlayBackm_Click);
                    menuItemPlayBack.DropDownItems.Add(menuItemPlayBack5m);

                    menuItemPlayBackmm = new ToolStripMenuItem("自定义");
                    menuItemPlayBackmm.Click += new EventHandler(menuItemPlayBackm_Click);
                    menuItemPlayBack.DropDownItems.Add(menuItemPlayBackmm);
                }
                // Visibility is checked again on every right-click, so a change in the "录像管理"
                // right takes effect at the next click.
                menuItemPlayBack.Visible = RightManager.ArrayFuncation.Contains("录像管理");

                // These items are added on the first click where either right is held. Nothing
                // removes them, so they stay in the menu even if the rights are lost later.
                if (RightManager.ArrayFuncation.Contains("设备配置") || RightManager.ArrayFuncation.Contains("设备设置"))
                {
                    if (menuItemSetPara == null)
                    {
                        menuItemSetPara = new ToolStripMenuItem("设置前端");
                        menuItemSetPara.Click += new EventHandler(menuItemSetPara_Click);
                        contextMenuDevice.Items.Add(menuItemSetPara);
                    }

                    if (menuItemSynDeviceName == null)
                    {
                        menuItemSynDeviceName = new ToolStripMenuItem("同步名称");

                        menuItemDownLoadDeviceName = new ToolStripMenuItem("同步设备名称到数据库");
                        menuItemDownLoadDeviceName.Click += new EventHandler(menuItemDownLoadDeviceName_Click);

                        menuItemUpLoadDeviceName = new ToolStripMenuItem("同步设备名称到设备");
                        menuItemUpLoadDeviceName.Click += new EventHandler(menuItemUpLoadDeviceName_Click);

                        menuItemSynDeviceName.DropDownItems.Add(menuItemDownLoadDeviceName);
                        menuItemSynDeviceName.DropDownItems.Add(menuItemUpLoadDeviceName);

                        contextMenuDevice.Items.Add(menuItemSynDeviceName);
                    }

                }


                // Cursor.Position is in screen coordinates, and Show with a control expects a
                // point relative to that control, hence PointToClient.
                contextMenuDevice.Show(imageContainer, imageContainer.PointToClient(Cursor.Position));
            }
            catch (Exception ex)
            {
                ErrorsAccess.Write(ex);
            }
        }

        /// <summary>
        /// Shared by all four playback items, which it tells apart by their text. "1分钟前", "3分钟前"
        /// and "5分钟前" give offsets of 1, 3 and 5, and "自定义" keeps the default 0. For example,
        /// clicking "3分钟前" calls ShowRecordForm(3).
        /// </summary>
        private void menuItemPlayBackm_Click(object sender, EventArgs e)
        {
            try
            {
                ToolStripMenuItem menuItem = sender as ToolStripMenuItem;

                // Only a camera with a VideoBase registered under its deviceGuid can play back;
                // otherwise the click does nothing.
                if (!VideoManager.HashVideoDevice.Contains(deviceGuid))
                {
                    return;
                }

                VideoBase video = VideoManager.HashVideoDevice[deviceGuid] as VideoBase;
                if (video == null)
                {
                    return;
                }


                int timepos = 0;
                if (menuItem.Text == "1分钟前")
                {
                    timepos = 1;
                }
                else if (menuItem.Text == "3分钟前")
                {
                    timepos = 3;
                }
                else if (menuItem.Text == "5分钟前")
                {
                    timepos = 5;
                }

                video.ShowRecordForm(timepos);

            }
            catch (Exception ex)
            {
                ErrorsAccess.Write(ex);
            }
        }

        private void menuItemSetPara_Click(object sender, EventArgs e)
        {
            try
            {
                // SetDevice takes a list of devices, so this camera is wrapped as a one-item list.
                ArrayList arrList = new ArrayList();
                arrList.Add(this);
                SetDevice(arrList);
            }
            catch (Exception ex)
            {
                ErrorsAccess.Write(ex);
            }
        }

        /// <summary>
        /// Pushes the stored name to the device through the registered VideoBase and reports the
        /// boolean result in a message box; with no registered video nothing is shown.
        /// </summary>
        public void menuItemUpLoadDeviceName_Click(object sender, EventArgs e)
        {
            try
            {
                if (!VideoManager.HashVideoDevice.Contains(deviceGuid))
                {
                    return;
                }

                VideoBase video = VideoManager.HashVideoDevice[deviceGuid] as VideoBase;
                if (video == null)
                {
                    return;
                }

                if (video.UpLoadVideoName())
                {
                    MessageBox.Show("同步成功！");
                }
                else
                {
                    MessageBox.Show("同步失败！");
                }
            }
            catch (Exception ex)
            {
                ErrorsAccess.Write(ex);
            }
        }

        /// <summary>
        /// Same flow as the upload handler, but calls DownLoadVideoName to bring the name from the
        /// device into the database.
        /// </summary>
        public void menuItemDownLoadDeviceName_Click(object sender, EventArgs e)
        {
            try
            {
                if (!VideoManager.HashVideoDevice.Contains(deviceGuid))
                {
                    return;
                }

                VideoBase video = VideoManager.HashVideoDevice[deviceGuid] as VideoBase;
                if (video == null)
                {
                    return;
                }

                if (video.DownLoadVideoName())
                {
                    MessageBox.Show("同步成功！");
                }
                else
                {
                    MessageBox.Show("同步失败！");
                }
            }
            catch (Exception ex)
            {
                ErrorsAccess.Write(ex);
            }
        }

        private void menuItemSynDeviceName_Click(object sender, EventArgs e)
        {
        }
        #endregion

        #region 事件处理

        /// <summary>
        /// Returns false without touching state when the base rejects the event. Otherwise it
        /// returns true, even when reading the attributes below throws, because that error is only
        /// logged.
        /// </summary>
        public override bool ProcessEvent(XmlNode xmlNodeEvent)
        {
            if (!base.ProcessEvent(xmlNodeEvent))
            {
                return false;
            }

            try
            {
                // A missing eventname, tag or time attribute throws a NullReferenceException here,
                // so state2 and the time may be left unchanged or only partly updated.
                string strEventName = xmlNodeEvent.Attributes["eventname"].Value.Trim();
                if (strEventName == "状态")
                {
                    state2 = xmlNodeEvent.Attributes["tag"].Value.Trim();
                    m_strState2LastTime = xmlNodeEvent.Attributes["time"].Value.Trim();
                }

                // Called for every accepted event, not only status events, so the icon is
                // refreshed from the current state2 each time.
                ChangeImage(strEventName);
            }
            catch (Exception ex)
            {
                ErrorsAccess.Write(ex);
            }
            return true;
        }
        /// <summary>
        /// Chooses the icon from state2, not from strCommand. A status that contains any of the
        /// five fault keywords gives the _Alarm.gif icon, and anything else gives _Normal.gif.
        /// </summary>
        public void ChangeImage(string strCommand)
        {
            try
            {
                strCommand = state2;
                if (strCommand.Contains("掉线"))
                {
                    // Keeps the text before the first underscore and appends the suffix; e.g.
                    // "Camera_Normal.gif" with state2 "设备掉线" becomes "Camera_Alarm.gif". An
                    // underscore earlier in the path cuts it at that point.
                    imagePath = imagePath.Split('_')[0] + "_Alarm.gif";
                    imageURL = imageURL.Split('_')[0] + "_Alarm.gif";
                }
                else if (strCommand.Contains("故障"))
                {
                    imagePath = imagePath.Split('_')[0] + "_Alarm.gif";
                    imageURL = imageURL.Split('_')[0] + "_Alarm.gif";
                }
                else if (strCommand.Contains("录像异常"))
                {
                    imagePath = imagePath.Split('_')[0] + "_Alarm.gif";
                    imageURL = imageURL.Split('_')[0] + "_Alarm.gif";
                }
                else if (strCommand.Contains("视频丢失"))
                {
                    imagePath = imagePath.Split('_')[0] + "_Alarm.gif";
                    imageURL = imageURL.Split('_')[0] + "_Alarm.gif";
                }
                else if (strCommand.Contains("用户名密码错误"))
                {
                    imagePath = imagePath.Split('_')[0] + "_Alarm.gif";
                    imageURL = imageURL.Split('_')[0] + "_Alarm.gif";
                }
                else
                {
                    imagePath = imagePath.Split('_')[0] + "_Normal.gif";
                    imageURL = imageURL.Split('_')[0] + "_Normal.gif";
                }

                // Resources are reloaded from the new paths before the display is redrawn, so the
                // redraw shows the new icon.
                InitResurce();
                UpdateDisplay();
            }
            catch (Exception ex)
            {
                ErrorsAccess.Write(ex);
            }
        }

        #endregion

        #region 其他信息

        /// <summary>
        /// Adds the current status and the time of the last status event to the base description;
        /// the time is empty until a status event arrives.
        /// </summary>
        public override string GetDescription()
        {
            string strInfo = base.GetDescription();

            strInfo = strInfo + "；\n设备状态：" + state2;
            strInfo = strInfo + "；\n刷新时刻：" + m_strState2LastTime;

            return strInfo;
        }
        #endregion
    }
}
