/*
 * Owner-draws a combo box's items and raises DeleteItem when a left click in the drop-down list
 * lands on an item's image area. ComboBoxDrawItem fills each item and draws the delete image on
 * the selected one. It also records a 15 by 15 area per drawn item in a shared dictionary.
 * OnComboHandleCreated finds the native list window and subclasses it with NativeComboClass, whose
 * WndProc turns left-button-down messages into MouseDown events. OnListMouseDown then looks the
 * click point up in the dictionary and hands the recorded draw arguments to DeleteItem
 * subscribers.
 */
namespace IISManager
{
    using Microsoft.VisualBasic;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public class ComboBoxEx : ComboBox
    {
        /// <summary>
        /// Subscribers to DeleteItem, combined and removed only through the event accessors.
        /// </summary>
        private DeleteItemHandle deleteItemHandler;
        /// <summary>
        /// Wraps the drop-down list window once OnComboHandleCreated assigns its handle; before
        /// that it receives no messages.
        /// </summary>
        private NativeComboClass nativeCombo;
        /// <summary>
        /// Read from the class resources under the key deleteImage. If it is null, no image is
        /// drawn, but the area is still recorded and clicks there still raise DeleteItem.
        /// </summary>
        private System.Drawing.Image deleteImage;
        /// <summary>
        /// Maps each image area, in the coordinates of the DrawItem bounds, to the arguments of the
        /// item drawn there last; entries are only added or replaced here.
        /// </summary>
        private Dictionary<Rectangle, DrawItemEventArgs> itemButtonRects;

        /// <summary>
        /// Items are owner-drawn at a fixed height; DrawItem records each item's button area, and
        /// once the handle exists the drop-down list window is subclassed to catch clicks there.
        /// </summary>
        public ComboBoxEx()
        {
            this.itemButtonRects = new Dictionary<Rectangle, DrawItemEventArgs>();
            this.nativeCombo = new NativeComboClass();
            this.deleteImage = (System.Drawing.Image) new ComponentResourceManager(typeof(ComboBoxEx)).GetObject("deleteImage");
            base.DrawMode = DrawMode.OwnerDrawFixed;
            base.DrawItem += new DrawItemEventHandler(this.ComboBoxDrawItem);
            base.HandleCreated += new EventHandler(this.OnComboHandleCreated);
        }

        /// <summary>
        /// Fills a COMBOBOXINFO structure for the given combo box; the caller must set Size first.
        /// </summary>
        [DllImport("user32", EntryPoint = "GetComboBoxInfo")]
        private static extern int GetComboBoxInfo(IntPtr hwnd, ref ComboInfo info);

        /// <summary>
        /// Subscribers get a null sender, because NativeComboClass raises MouseDown with null, and
        /// the DrawItemEventArgs recorded for the clicked area, whose Index names the item.
        /// </summary>
        [Description("点击选项删除按钮触发")]
        public event DeleteItemHandle DeleteItem
        {
            // Synchronized locks on this instance, so concurrent adds and removes cannot lose a
            // handler.
            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
            add
            {
                this.deleteItemHandler = (DeleteItemHandle) Delegate.Combine(this.deleteItemHandler, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
            remove
            {
                this.deleteItemHandler = (DeleteItemHandle) Delegate.Remove(this.deleteItemHandler, value);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnComboHandleCreated(object sender, EventArgs e)
        {
            ComboInfo info = default(ComboInfo);
            // GetComboBoxInfo requires Size to hold the structure's byte size before the call.
            info.Size = Marshal.SizeOf(info);
            GetComboBoxInfo(base.Handle, ref info);
            // The handler is attached before the window is assigned, so the first message after
            // subclassing can already raise it.
            this.nativeCombo.MouseDown += new MouseEventHandler(this.OnListMouseDown);
            // ListHandle is the drop-down list window; from here on its messages pass through
            // NativeComboClass.WndProc.
            this.nativeCombo.AssignHandle(info.ListHandle);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ComboBoxDrawItem(object sender, DrawItemEventArgs e)
        {
            // An empty combo box, or one with no selection, draws with index -1: there is no item.
            if (e.Index < 0)
            {
                return;
            }
            if ((e.State & DrawItemState.Selected) != DrawItemState.None)
            {
                LinearGradientBrush selectedBrush = new LinearGradientBrush(e.Bounds, Color.FromArgb(255, 251, 237), Color.FromArgb(255, 236, 181), LinearGradientMode.Vertical);
                // The rectangle starts at x 0 and is one pixel shorter, so the bottom line of
                // DrawRectangle, which reaches one pixel past the height, stays inside the item.
                Rectangle selectedRectangle = new Rectangle(0, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height - 1);
                e.Graphics.FillRectangle(selectedBrush, selectedRectangle);
                Pen borderPen = new Pen(Color.FromArgb(229, 195, 101));
                e.Graphics.DrawRectangle(borderPen, selectedRectangle);
                selectedBrush.Dispose();
                borderPen.Dispose();
            }
            else
            {
                SolidBrush backBrush = new SolidBrush(Color.FromArgb(217, 223, 230));
                e.Graphics.FillRectangle(backBrush, e.Bounds);
                backBrush.Dispose();
            }
            // The area is 15 by 15 at the item's top, 18 pixels (0x12) in from the right edge. For
            // a 200-pixel-wide item it starts at x 182 and covers x 182 to 196.
            Rectangle rectangle = new Rectangle(e.Bounds.Width - 0x12, e.Bounds.Y, 15, 15);
            // An area is recorded for every drawn item, selected or not, even though the image
            // appears only on the selected one. The item drawn last in an area replaces the one
            // recorded there before, as when the list scrolls.
            this.itemButtonRects[rectangle] = e;
            if (((e.State & DrawItemState.Selected) != DrawItemState.None) && (this.deleteImage != null))
            {
                e.Graphics.DrawImage(this.deleteImage, rectangle);
            }
            // Text starts at x 10 and gets the item width minus 15, one line centered vertically;
            // for a 200-pixel item that is 185 pixels.
            Rectangle layoutRectangle = new Rectangle(10, rectangle.Y, e.Bounds.Width - rectangle.Width, e.Bounds.Height + 2);
            string s = base.Items[e.Index].ToString();
            StringFormat format = new StringFormat {
                LineAlignment = StringAlignment.Center
            };
            Font font = new Font("ynJjZ4f8ME", 14f);
            e.Graphics.DrawString(s, font, Brushes.Black, layoutRectangle, format);
            font.Dispose();
            format.Dispose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnListMouseDown(object sender, MouseEventArgs args)
        {
            // Dictionary order is not defined, so if recorded areas overlap, which one is found
            // first is not specified.
            using (Dictionary<Rectangle, DrawItemEventArgs>.Enumerator enumerator = this.itemButtonRects.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<Rectangle, DrawItemEventArgs> current = enumerator.Current;
                    // The first recorded area containing the point wins, and its value carries the
                    // Index of the item drawn there last.
                    if (current.Key.Contains(args.Location))
                    {
                        DeleteItemHandle handler = this.deleteItemHandler;
                        if (handler != null)
                        {
                            handler(RuntimeHelpers.GetObjectValue(sender), current.Value);
                        }
                        break;
                    }
                }
            }
        }

        public delegate void DeleteItemHandle(object sender, DrawItemEventArgs e);

        /// <summary>
        /// Subclasses the drop-down list window so each of its messages is seen here before the
        /// default handling.
        /// </summary>
        public class NativeComboClass : NativeWindow
        {
            private MouseEventHandler mouseDownHandler;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public NativeComboClass()
            {
            }

            public event MouseEventHandler MouseDown
            {
                [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
                add
                {
                    this.mouseDownHandler = (MouseEventHandler) Delegate.Combine(this.mouseDownHandler, value);
                }
                [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
                remove
                {
                    this.mouseDownHandler = (MouseEventHandler) Delegate.Remove(this.mouseDownHandler, value);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            protected override void WndProc(ref Message m)
            {
                MouseEventHandler handler;
                // 0x201 is WM_LBUTTONDOWN; its LParam holds the client x in the low 16 bits and y
                // in the high 16 bits.
                if (m.Msg == 0x201)
                {
                    // Example: an LParam of 0x00320014 gives x 20 and y 50.
                    int x = m.LParam.ToInt32() & 0xffff;
                    int y = m.LParam.ToInt32() >> 0x10;
                    handler = this.mouseDownHandler;
                    if (handler != null)
                    {
                        handler(null, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                    }
                }
                // The message is passed on whether or not a handler ran, so the list's own
                // handling of the click still follows.
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// Mirrors the Win32 COMBOBOXINFO layout field for field; order and types must stay as they
        /// are because it is marshaled by reference.
        /// </summary>
        private struct ComboInfo
        {
            public int Size;
            public ComboBoxEx.ComboRect ItemRect;
            public ComboBoxEx.ComboRect ButtonRect;
            public int ButtonState;
            public IntPtr ComboHandle;
            public IntPtr ItemHandle;
            public IntPtr ListHandle;
        }

        /// <summary>
        /// Mirrors the Win32 RECT: four 32-bit edges.
        /// </summary>
        private struct ComboRect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }
    }
}
