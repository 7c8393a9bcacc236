// Stand-in for the DORTATEC map client ("GisMap"), the host program that loads device plug-ins:
// DeviceBase, the base of every device on the map, with only the members that IPCameraJY calls.
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace DORTATEC
{
    public class DeviceBase
    {
        protected DataRow dataRow;
        protected string deviceGuid = "", deviceName = "", addressCode = "", interfaceName = "";
        protected string state1 = "", state2 = "", m_strState2LastTime = "", imagePath = "", imageURL = "";
        protected ContextMenuStrip contextMenuDevice = null;
        public PictureBox imageContainer = new PictureBox { Size = new Size(32, 32), SizeMode = PictureBoxSizeMode.Zoom };
        private readonly ToolTip toolTip = new ToolTip { ShowAlways = true };

        public DeviceBase()
        {
        }

        public DeviceBase(DataRow row)
        {
            dataRow = row;
        }

        public virtual bool Initialize()
        {
            imageContainer.DoubleClick += (sender, e) => OnDoubleClick(e);
            imageContainer.MouseUp += (sender, e) => { if (e.Button == MouseButtons.Right) OnRClick(e); };
            return InitData();
        }

        protected virtual bool InitData()
        {
            if (dataRow == null)
            {
                return false;
            }
            deviceGuid = dataRow["ID"].ToString();
            deviceName = dataRow["MC"].ToString();
            addressCode = dataRow["KW"].ToString();
            interfaceName = dataRow["JK"].ToString();
            imagePath = imageURL = dataRow["TP"].ToString();
            return true;
        }

        public void InitResurce()
        {
            imageContainer.Image = Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, imagePath));
        }

        public void UpdateDisplay()
        {
            toolTip.SetToolTip(imageContainer, GetDescription());
            imageContainer.Invalidate();
        }

        public virtual string GetDescription()
        {
            return "设备名称：" + deviceName + "；\n设备地址：" + addressCode;
        }

        public virtual DataRow GetColoneInfo()
        {
            DataRow row = dataRow.Table.NewRow();
            row.ItemArray = dataRow.ItemArray;
            row["ID"] = Guid.NewGuid().ToString();
            return row;
        }

        public virtual bool ProcessEvent(XmlNode xmlNodeEvent)
        {
            XmlAttribute code = xmlNodeEvent.Attributes["addresscode"];
            return code != null && code.Value == addressCode;
        }

        public virtual string GetString(string strName)
        {
            return "";
        }

        public virtual void SetString(string strName, string strValue)
        {
        }

        public virtual void OnDoubleClick(EventArgs e)
        {
        }

        public virtual void OnRClick(EventArgs e)
        {
        }

        // The host's "设置前端" dialog: one field for each encoder key, applied to every device on OK.
        public void SetDevice(ArrayList devices)
        {
            string[] keys = { "EBRAND", "EUSER", "EPASS", "ESURL", "EPORT" };
            TextBox[] boxes = new TextBox[keys.Length];
            DeviceBase first = (DeviceBase)devices[0];
            using (Form form = new Form { Text = "设置前端", ClientSize = new Size(320, 200) })
            {
                TableLayoutPanel panel = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Fill };
                for (int i = 0; i < keys.Length; i++)
                {
                    panel.Controls.Add(new Label { Text = keys[i], AutoSize = true });
                    boxes[i] = new TextBox { Name = keys[i], Text = first.GetString(keys[i]), Width = 200 };
                    panel.Controls.Add(boxes[i]);
                }
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                panel.Controls.Add(ok);
                panel.Controls.Add(cancel);
                form.Controls.Add(panel);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                foreach (DeviceBase device in devices)
                {
                    for (int i = 0; i < keys.Length; i++)
                    {
                        device.SetString(keys[i], boxes[i].Text);
                    }
                }
            }
        }
    }
}
