using System;
using System.Drawing;
using System.Windows.Forms;
using WorldCup.Localization;

namespace EvbeRex
{
    partial class UpdaterForm
    {
        private System.ComponentModel.IContainer components = null;
        private MainMenu mainMenu1;
        private MenuItem menuItem1;
        private MenuItem menuItem2;
        private EvbeRex.Controls.UpdaterControl updaterControl1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.mainMenu1 = new MainMenu();
            this.menuItem1 = new MenuItem();
            this.menuItem2 = new MenuItem();
            this.updaterControl1 = new EvbeRex.Controls.UpdaterControl();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItem2);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = WCStrings.Current.Back;
            this.menuItem1.Click += new EventHandler(this.menuItem1_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Text = WCStrings.Current.Start;
            this.menuItem2.Click += new EventHandler(this.menuItem2_Click);
            // 
            // updaterControl1
            // 
            this.updaterControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.updaterControl1.Dock = DockStyle.Fill;
            this.updaterControl1.BackColor = Color.Black;
            this.updaterControl1.Location = new Point(4, 4);
            this.updaterControl1.Name = "updaterControl1";
            this.updaterControl1.Size = new Size(233, 261);
            this.updaterControl1.TabIndex = 0;
            this.updaterControl1.Text = "updaterControl1";
            // 
            // UpdaterForm
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = Color.Black;
            this.ClientSize = new Size(240, 268);
            this.Controls.Add(this.updaterControl1);
            this.Menu = this.mainMenu1;
            this.Name = "UpdaterForm";
            this.Text = "UpdaterForm";
            this.ResumeLayout(false);
        }
    }
}
