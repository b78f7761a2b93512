// Stand-in for Tulpep.NotificationWindow (no registry serves it): PopupNotifier, a small borderless WinForms window at the bottom right of the screen.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Tulpep.NotificationWindow
{
    /// <summary>
    /// 通知を画面右下に Delay ミリ秒表示する。上から見出し帯（HeaderHeight）、TitleText、ContentText の順に並べる。
    /// </summary>
    public class PopupNotifier : Component
    {
        /// <summary>表示する時間（ミリ秒）。</summary>
        public int Delay { get; set; } = 3000;

        public Size Size { get; set; } = new Size(400, 100);

        /// <summary>移動用のつまみを出すか。この代替はつまみを描かず、値を保持するだけ。</summary>
        public bool ShowGrip { get; set; } = true;

        public int HeaderHeight { get; set; } = 9;

        public string TitleText { get; set; }

        public string ContentText { get; set; }

        public Color BodyColor { get; set; } = SystemColors.Control;

        public Font ContentFont { get; set; } = SystemFonts.DefaultFont;

        /// <summary>
        /// 通知を表示する。フォーカスは奪わず、Delay ミリ秒後に閉じる。
        /// </summary>
        public void Popup()
        {
            var area = Screen.PrimaryScreen.WorkingArea;
            var form = new NotifyForm
            {
                FormBorderStyle = FormBorderStyle.None,
                ShowInTaskbar = false,
                TopMost = true,
                StartPosition = FormStartPosition.Manual,
                Size = this.Size,
                Location = new Point(area.Right - this.Size.Width, area.Bottom - this.Size.Height),
                BackColor = this.BodyColor,
            };
            // Dock は後から加えたものが先に付くので、本文・表題・見出し帯の順に加える
            var content = new Label { Text = this.ContentText, Font = this.ContentFont, Dock = DockStyle.Fill, Padding = new Padding(8) };
            var title = new Label { Text = this.TitleText, Font = new Font(this.ContentFont, FontStyle.Bold), Dock = DockStyle.Top, AutoSize = false, Height = this.ContentFont.Height + 8, Padding = new Padding(8, 4, 8, 0) };
            var header = new Panel { Dock = DockStyle.Top, Height = this.HeaderHeight, BackColor = ControlPaint.Dark(this.BodyColor) };
            form.Controls.Add(content);
            form.Controls.Add(title);
            form.Controls.Add(header);

            var timer = new Timer { Interval = this.Delay };
            timer.Tick += (s, e) => form.Close();
            form.FormClosed += (s, e) => { timer.Dispose(); form.Dispose(); };
            // The window appears at once and closes on the timer, with no slide or fade animation
            // and no close button, unlike the Tulpep PopupNotifier.
            form.Show();
            timer.Start();
        }

        /// <summary>
        /// 表示してもフォーカスを奪わない窓。
        /// </summary>
        private class NotifyForm : Form
        {
            protected override bool ShowWithoutActivation => true;
        }
    }
}
