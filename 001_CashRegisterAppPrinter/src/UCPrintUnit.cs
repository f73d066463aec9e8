/*
 * Shows one print-template entry as a row and lets the user toggle it, add text after it, or edit
 * its content. Clicks raise OnUnitEvent with a UnitEventType and optional text, so the owner can
 * react, while the control also writes changes straight into the shared PrintModel. RefreshUI
 * repaints the buttons and label from the model, and SetActived marks the row as selected. Editing
 * picks a dialog by the model's kind: table-type images, a logo file, a QR address, sub-models,
 * text containing a bracketed marker, or plain text.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.PrintModelService.Components;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CashRegisterAppPrinter
{
    /// <summary>
    /// 打印单元
    /// </summary>
    public class UCPrintUnit : UserControl
    {
        /// <summary>
        /// 按钮的背景颜色
        /// </summary>
        public static Color BTN_COLOR = Color.FromArgb(247, 194, 115);

        #region 定义事件
#pragma warning disable IDE1006 // 命名样式
        /// <summary>
        /// arg1 carries the entered or updated text for Add and Update events and is null for the
        /// others.
        /// </summary>
        public delegate void UCPrintUnitEventHandler(object sender, UnitEventType eventType, string arg1);
#pragma warning restore IDE1006 // 命名样式
        /// <summary>
        /// 定义打印
        /// </summary>
        public event UCPrintUnitEventHandler OnUnitEvent;
        #endregion

        /// <summary>
        /// 打印数据模型
        /// </summary>
        private PrintModel _printModel;

        /// <summary>
        /// 打印数据模型
        /// </summary>
        public PrintModel Model
        {
            get
            {
                return _printModel;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="printModel">打印数据模型</param>
        public UCPrintUnit(PrintModel printModel)
        {
            InitializeComponent();

            // The model must be stored before RefreshUI, which reads its fields; a null model
            // throws there.
            _printModel = printModel;

            RefreshUI();
        }
        public void RefreshUI()
        {
            lab_Text.Text = _printModel.Name;
            btn_Show.BackColor = _printModel.Show ? BTN_COLOR : Color.White;
            btn_Hide.BackColor = !_printModel.Show ? BTN_COLOR : Color.White;
            // The sub-item icon is only ever set here, so otherwise the designer image stays.
            if (null != _printModel.SubModels && _printModel.SubModels.Count > 0)
            {
                pictureBox1.Image = Properties.Resources.print_subitem;
            }
        }

        /// <summary>
        /// Active rows get a 2-pixel coloured border and height 53; inactive rows get a 1-pixel
        /// grey one and height 51, the designer size.
        /// </summary>
        public void SetActived(bool isActivied)
        {
            pnl_Back.BackColor = isActivied ? BTN_COLOR : Color.FromArgb(235, 235, 235);
            if (isActivied)
            {
                pnl_Back.Padding = new Padding(2);
                this.Height = 53;
            }
            else
            {
                pnl_Back.Padding = new Padding(1);
                this.Height = 51;
            }

        }
        private void btn_Hide_Click(object sender, EventArgs e)
        {
            // The event fires before Show changes, so handlers still see the old value; clicking
            // Hide on an already hidden row only activates it.
            if (_printModel.Show)
            {
                if (OnUnitEvent != null)
                {
                    OnUnitEvent(this, UnitEventType.Hide, null);
                }
                _printModel.Show = false;
                RefreshUI();
            }
            else
            {
                if (OnUnitEvent != null)
                {
                    OnUnitEvent(this, UnitEventType.Actived, null);
                }
            }
        }

        private void btn_Show_Click(object sender, EventArgs e)
        {
            // Mirrors btn_Hide_Click: handlers see Show still false, and a second click only
            // activates the row.
            if (!_printModel.Show)
            {
                if (OnUnitEvent != null)
                {
                    OnUnitEvent(this, UnitEventType.Show, null);
                }
                _printModel.Show = true;
                RefreshUI();
            }
            else
            {
                if (OnUnitEvent != null)
                {
                    OnUnitEvent(this, UnitEventType.Actived, null);
                }
            }
        }
        private void btn_Ctrl_Show_Algin_Right_Click(object sender, EventArgs e)
        {
            AddCustomTxt addFrm = new AddCustomTxt("");
            // Add is raised only on OK with non-blank text; cancelling or blank input raises
            // nothing.
            if (addFrm.ShowDialog() == DialogResult.OK && !string.IsNullOrWhiteSpace(addFrm.Txt))
            {
                if (OnUnitEvent != null)
                {
                    OnUnitEvent(this, UnitEventType.Add, addFrm.Txt);
                }
            }
        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {
            // Wired to the back, label, middle and right panels. For images, a click on a row that
            // is already active (its back colour equals BTN_COLOR) opens the editor, which raises
            // Actived too, so Actived fires twice then.
            if (_printModel.IsImage)
            {
                if (pnl_Back.BackColor == BTN_COLOR)
                {
                    editShowTxtClick(null, null);
                }
            }
            if (OnUnitEvent != null)
            {
                OnUnitEvent(this, UnitEventType.Actived, null);
            }
        }

        private void editShowTxtClick(object sender, EventArgs e)
        {
            if (OnUnitEvent != null)
            {
                OnUnitEvent(this, UnitEventType.Actived, null);
            }
            // Editing happens only when the entry is shown and UnEditState is Hide; otherwise the
            // click just activates the row.
            if (!_printModel.Show || _printModel.UnEditState != PrintModel.UnEditStateType.Hide)
            {
                return;
            }

            if (_printModel.IsImage)//logo图片/二维码地址
            {
                // Tests the decimal text of ImageType, so 3, 30 or 312 all open the table editor.
                if (_printModel.ImageType.ToString().StartsWith("3"))
                {
                    EditTableModel tableFrm = new EditTableModel(_printModel);
                    tableFrm.ShowDialog();
                }
                // These checks are separate ifs, not else-ifs, so one click can open more than one
                // editor.
                if (0 == _printModel.ImageType && !_printModel.UnEdit)//logo图片
                {
                    editLogo();
                }
                if (_printModel.Id == "qrcodeUrlNew")//二维码地址
                {
                    AddCustomTxt addFrm = new AddCustomTxt(Config.zh("请输入门店二维码地址"));
                    addFrm.Txt = _printModel.Context;
                    if (addFrm.ShowDialog() == DialogResult.OK)
                    {
                        // Brackets are refused because they delimit markers elsewhere in the
                        // template text.
                        if (addFrm.Txt.IndexOf('[') > -1 || addFrm.Txt.IndexOf(']') > -1)
                        {
                            MessageBox.Show(Config.zh("不能设置标记字符 ") + "\"[\"、\"]\"");
                        }
                        else
                        {
                            _printModel.Context = addFrm.Txt;
                            if (OnUnitEvent != null)
                            {
                                OnUnitEvent(this, UnitEventType.Update, addFrm.Txt);
                            }
                        }
                    }
                }
            }
            else
            {
                if (null != _printModel.SubModels && _printModel.SubModels.Count > 0)
                {
                    // Entries with sub-models are edited as a whole in their own dialog and skip
                    // the text editors below.
                    EditSubModel editFrm = new EditSubModel(_printModel);
                    editFrm.ShowDialog();
                    return;
                }
                else if (!string.IsNullOrWhiteSpace(_printModel.ShowTxt) && _printModel.ShowTxt.IndexOf('[') > -1 && _printModel.ShowTxt.IndexOf('[') < _printModel.ShowTxt.IndexOf(']'))
                {//标记类修改
                    // Reached when ShowTxt has a '[' before the first ']'. The text is split
                    // around that marker and only the parts before and after are editable. For
                    // "Tel:[phone] end", '[' is at 4 and ']' at 10, giving Pre "Tel:", marker
                    // "[phone]" (length 10-4+1=7) and After " end".
                    AddCustomTxt addFrm = new AddCustomTxt(true, _printModel.PhoneHide > 0, "");
                    int indexLeft = _printModel.ShowTxt.IndexOf('[');
                    int indexRight = _printModel.ShowTxt.IndexOf(']');
                    addFrm.Pre = _printModel.ShowTxt.Substring(0, indexLeft);
                    addFrm.After = _printModel.ShowTxt.Substring(indexRight + 1);
                    addFrm.PhoneHide = _printModel.PhoneHide;
                    string magTxt = _printModel.ShowTxt.Substring(indexLeft, (indexRight - indexLeft) + 1);
                    if (addFrm.ShowDialog() == DialogResult.OK)
                    {
                        // A bracket in Pre or After would change which pair the next edit finds as
                        // the marker, so the edit is refused and nothing is stored.
                        if (addFrm.Pre.IndexOf('[') > -1 || addFrm.Pre.IndexOf(']') > -1 || addFrm.After.IndexOf('[') > -1 || addFrm.After.IndexOf(']') > -1)
                        {
                            MessageBox.Show(Config.zh("不能设置标记字符 ") + "\"[\"、\"]\"");
                            return;
                        }

                        _printModel.ShowTxt = (addFrm.Pre + magTxt + addFrm.After);
                        _printModel.PhoneHide = addFrm.PhoneHide;
                        if (OnUnitEvent != null)
                        {
                            OnUnitEvent(this, UnitEventType.Update, _printModel.ShowTxt);
                        }
                    }
                    return;
                }
                //自定义文字
                AddCustomTxt addCustFrm = new AddCustomTxt("");
                // Plain-text fallback for entries without a marker; the current text is offered
                // for editing.
                addCustFrm.Txt = _printModel.ShowTxt;
                if (addCustFrm.ShowDialog() == DialogResult.OK)
                {
                    // Same bracket rule as above, since a bracket here would turn plain text into
                    // a marker the next time it is edited.
                    if (addCustFrm.Txt.IndexOf('[') > -1 || addCustFrm.Txt.IndexOf(']') > -1)
                    {
                        MessageBox.Show(Config.zh("不能设置标记字符 ") + "\"[\"、\"]\"");
                        return;
                    }
                    else
                    {
                        _printModel.ShowTxt = addCustFrm.Txt;
                        if (OnUnitEvent != null)
                        {
                            OnUnitEvent(this, UnitEventType.Update, addCustFrm.Txt);
                        }
                    }
                }
            }
        }

        private void editLogo()
        {
            //选择Logo图片
            OpenFileDialog openFileFrm = new OpenFileDialog();
            openFileFrm.Filter = Config.zh("图片|*.jpg;*.jpeg;*.bmp;*.png;");
            openFileFrm.RestoreDirectory = true;
            if (openFileFrm.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            try
            {
                // The picture is copied into a pts folder under the process's working directory,
                // overwriting any file of that name. Context keeps the relative path with its
                // leading backslash, and a missing folder makes File.Copy throw into the catch
                // below.
                string path = @"\pts\" + openFileFrm.SafeFileName;
                File.Copy(openFileFrm.FileName, Environment.CurrentDirectory + path, true);

                _printModel.Context = path;
                MessageBox.Show(Config.zh("设置成功"));

            }
            catch (Exception ex)
            {
                MessageBox.Show(Config.zh("设置失败：") + ex.Message);
            }
        }

        #region 组件设计器生成的代码

        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            // Frees the designer component container only on explicit disposal, then lets the base
            // class release the child controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UCPrintUnit));
            this.pnl_Back = new System.Windows.Forms.Panel();
            this.pnl_Left = new System.Windows.Forms.Panel();
            this.lab_Text = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pnl_Middle = new System.Windows.Forms.Panel();
            this.btn_Hide = new System.Windows.Forms.Button();
            this.btn_Show = new System.Windows.Forms.Button();
            this.pnl_Right = new System.Windows.Forms.Panel();
            this.btn_Ctrl_Show_Algin_Right = new System.Windows.Forms.Button();
            this.pnl_Back.SuspendLayout();
            this.pnl_Left.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.pnl_Middle.SuspendLayout();
            this.pnl_Right.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnl_Back
            // 
            this.pnl_Back.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(235)))), ((int)(((byte)(235)))));
            this.pnl_Back.Controls.Add(this.pnl_Left);
            this.pnl_Back.Controls.Add(this.pnl_Middle);
            this.pnl_Back.Controls.Add(this.pnl_Right);
            this.pnl_Back.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnl_Back.Location = new System.Drawing.Point(1, 1);
            this.pnl_Back.Name = "pnl_Back";
            this.pnl_Back.Padding = new System.Windows.Forms.Padding(1);
            this.pnl_Back.Size = new System.Drawing.Size(648, 49);
            this.pnl_Back.TabIndex = 0;
            this.pnl_Back.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // pnl_Left
            // 
            this.pnl_Left.Controls.Add(this.lab_Text);
            this.pnl_Left.Controls.Add(this.pictureBox1);
            this.pnl_Left.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnl_Left.Location = new System.Drawing.Point(1, 1);
            this.pnl_Left.Name = "pnl_Left";
            this.pnl_Left.Size = new System.Drawing.Size(419, 47);
            this.pnl_Left.TabIndex = 1;
            // 
            // lab_Text
            // 
            this.lab_Text.BackColor = System.Drawing.Color.White;
            this.lab_Text.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lab_Text.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lab_Text.Font = new System.Drawing.Font(CashRegisterApp.Common.AppConfig.Config.zh("微软雅黑"), 12F);
            this.lab_Text.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(74)))), ((int)(((byte)(74)))), ((int)(((byte)(74)))));
            this.lab_Text.Location = new System.Drawing.Point(48, 0);
            this.lab_Text.Name = "lab_Text";
            this.lab_Text.Size = new System.Drawing.Size(371, 47);
            this.lab_Text.TabIndex = 2;
            this.lab_Text.Text = CashRegisterApp.Common.AppConfig.Config.zh("商品名称");
            this.lab_Text.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lab_Text.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Left;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(48, 47);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.editShowTxtClick);
            // 
            // pnl_Middle
            // 
            this.pnl_Middle.BackColor = System.Drawing.Color.White;
            this.pnl_Middle.Controls.Add(this.btn_Hide);
            this.pnl_Middle.Controls.Add(this.btn_Show);
            this.pnl_Middle.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnl_Middle.Location = new System.Drawing.Point(420, 1);
            this.pnl_Middle.Name = "pnl_Middle";
            this.pnl_Middle.Size = new System.Drawing.Size(147, 47);
            this.pnl_Middle.TabIndex = 3;
            this.pnl_Middle.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // btn_Hide
            // 
            this.btn_Hide.BackColor = System.Drawing.Color.White;
            this.btn_Hide.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_Hide.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btn_Hide.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(194)))), ((int)(((byte)(115)))));
            this.btn_Hide.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Hide.Font = new System.Drawing.Font(CashRegisterApp.Common.AppConfig.Config.zh("微软雅黑"), 12F);
            this.btn_Hide.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.btn_Hide.Location = new System.Drawing.Point(73, 4);
            this.btn_Hide.Margin = new System.Windows.Forms.Padding(2);
            this.btn_Hide.Name = "btn_Hide";
            this.btn_Hide.Size = new System.Drawing.Size(70, 40);
            this.btn_Hide.TabIndex = 18;
            this.btn_Hide.Text = CashRegisterApp.Common.AppConfig.Config.zh("不显示");
            this.btn_Hide.UseVisualStyleBackColor = false;
            this.btn_Hide.Click += new System.EventHandler(this.btn_Hide_Click);
            // 
            // btn_Show
            // 
            this.btn_Show.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(194)))), ((int)(((byte)(115)))));
            this.btn_Show.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_Show.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btn_Show.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(194)))), ((int)(((byte)(115)))));
            this.btn_Show.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Show.Font = new System.Drawing.Font(CashRegisterApp.Common.AppConfig.Config.zh("微软雅黑"), 12F);
            this.btn_Show.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.btn_Show.Location = new System.Drawing.Point(4, 4);
            this.btn_Show.Margin = new System.Windows.Forms.Padding(2);
            this.btn_Show.Name = "btn_Show";
            this.btn_Show.Size = new System.Drawing.Size(70, 40);
            this.btn_Show.TabIndex = 17;
            this.btn_Show.Text = CashRegisterApp.Common.AppConfig.Config.zh("显示");
            this.btn_Show.UseVisualStyleBackColor = false;
            this.btn_Show.Click += new System.EventHandler(this.btn_Show_Click);
            // 
            // pnl_Right
            // 
            this.pnl_Right.BackColor = System.Drawing.Color.White;
            this.pnl_Right.Controls.Add(this.btn_Ctrl_Show_Algin_Right);
            this.pnl_Right.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnl_Right.Location = new System.Drawing.Point(567, 1);
            this.pnl_Right.Name = "pnl_Right";
            this.pnl_Right.Size = new System.Drawing.Size(80, 47);
            this.pnl_Right.TabIndex = 2;
            this.pnl_Right.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // btn_Ctrl_Show_Algin_Right
            // 
            this.btn_Ctrl_Show_Algin_Right.BackColor = System.Drawing.Color.White;
            this.btn_Ctrl_Show_Algin_Right.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_Ctrl_Show_Algin_Right.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btn_Ctrl_Show_Algin_Right.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(194)))), ((int)(((byte)(115)))));
            this.btn_Ctrl_Show_Algin_Right.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Ctrl_Show_Algin_Right.Font = new System.Drawing.Font(CashRegisterApp.Common.AppConfig.Config.zh("宋体"), 14F);
            this.btn_Ctrl_Show_Algin_Right.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.btn_Ctrl_Show_Algin_Right.Location = new System.Drawing.Point(5, 4);
            this.btn_Ctrl_Show_Algin_Right.Margin = new System.Windows.Forms.Padding(2);
            this.btn_Ctrl_Show_Algin_Right.Name = "btn_Ctrl_Show_Algin_Right";
            this.btn_Ctrl_Show_Algin_Right.Size = new System.Drawing.Size(70, 40);
            this.btn_Ctrl_Show_Algin_Right.TabIndex = 14;
            this.btn_Ctrl_Show_Algin_Right.Text = "＋";
            this.btn_Ctrl_Show_Algin_Right.UseVisualStyleBackColor = false;
            this.btn_Ctrl_Show_Algin_Right.Click += new System.EventHandler(this.btn_Ctrl_Show_Algin_Right_Click);
            // 
            // UCPrintUnit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnl_Back);
            this.Name = "UCPrintUnit";
            this.Padding = new System.Windows.Forms.Padding(1);
            this.Size = new System.Drawing.Size(650, 51);
            this.pnl_Back.ResumeLayout(false);
            this.pnl_Left.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.pnl_Middle.ResumeLayout(false);
            this.pnl_Right.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Child controls built in InitializeComponent; pnl_Back's back colour also serves as the
        /// active-row flag read in pictureBox1_Click.
        /// </summary>
        private Panel pnl_Back;
        private Panel pnl_Left;
        private Label lab_Text;
        private PictureBox pictureBox1;
        private Panel pnl_Middle;
        private Button btn_Hide;
        private Button btn_Show;
        private Panel pnl_Right;
        private Button btn_Ctrl_Show_Algin_Right;
    }
}
