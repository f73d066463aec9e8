/*
 * Thread-marshalling setters for WinForms controls. Each one checks InvokeRequired: from a non-UI
 * thread it runs the same assignment synchronously through Invoke, and on the UI thread it assigns
 * directly. The text box and button setters ignore a null control, while the other setters expect
 * a non-null one.
 */
using CashRegisterApp.Common.Tools;
using System;
using System.Windows.Forms;

namespace CashRegisterApp.Common.Camera
{
    public static class FormHelper
    {
        /// <summary>
        /// 设置控件启用状态
        /// </summary>
        /// <param name="control">控件</param>
        /// <param name="status">状态</param>
        public static void SetControlStatus(Control control, bool status)
        {
            // Invoke waits for the UI thread, so the caller returns only after the change is
            // applied; calling it from a thread the UI thread is itself waiting on would block
            // both.
            if (control.InvokeRequired)
            {
                control.Invoke(new Action(() =>
                {
                    control.Enabled = status;
                }));
                return;
            }

            control.Enabled = status;
        }

        /// <summary>
        /// 设置文本标签内容
        /// </summary>
        /// <param name="label">文本标签对象，不能为NULL</param>
        /// <param name="message">内容</param>
        /// <param name="status">状态</param>
        public static void SetLabelStatus(Label label, string message, bool status)
        {
            // Both branches set the text and also make the label visible.
            if (label.InvokeRequired)
            {
                label.Invoke(new Action(() =>
                {
                    label.Text = message;
                    label.Visible = true;
                }));
                return;
            }

            label.Text = message;
            label.Visible = true;
        }

        /// <summary>
        /// 设置文本框的内容
        /// </summary>
        /// <param name="tb">文本框</param>
        /// <param name="text">内容</param>
        public static void SetTextBoxText(TextBox tb, string text)
        {
            // A null text box is ignored rather than throwing.
            if (tb == null) return;
            if (tb.InvokeRequired)
            {
                tb.Invoke(new Action(() =>
                {
                    tb.Text = text;
                }));
                return;
            }

            tb.Text = text;
        }
        /// <summary>
        /// 设置按钮的内容
        /// </summary>
        /// <param name="tb">按钮</param>
        /// <param name="text">内容</param>
        public static void SetButtonText(Button tb, string text)
        {
            // A null button is ignored in the same way.
            if (tb == null) return;
            if (tb.InvokeRequired)
            {
                tb.Invoke(new Action(() =>
                {
                    tb.Text = text;
                }));
                return;
            }

            tb.Text = text;
        }
        /// <summary>
        /// 设置图片
        /// </summary>
        /// <param name="pictureBox">图片控件</param>
        /// <param name="bitmap">图片</param>
        public static void SetPictureBoxImage(PictureBox pictureBox, System.Drawing.Bitmap bitmap)
        {
            // The box takes ownership of bitmap: its previous image is disposed, with any error
            // from that swallowed, before the new one is assigned. Callers must not dispose the
            // bitmap afterwards or pass in the one already shown.
            if (pictureBox.InvokeRequired)
            {
                pictureBox.Invoke(new Action(() =>
                {
                    try
                    {
                        pictureBox.Image?.Dispose();
                    }
                    catch
                    {
                    }
                    pictureBox.Image = bitmap;
                }));
                return;
            }

            try
            {
                pictureBox.Image?.Dispose();
            }
            catch { }

            pictureBox.Image = bitmap;
        }
    }
}
