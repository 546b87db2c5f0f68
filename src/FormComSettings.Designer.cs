using System;

namespace Allebex
{
    partial class FormComSettings
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.button_save = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.numericUpDown_modbus_address = new System.Windows.Forms.NumericUpDown();
            this.button_auto = new System.Windows.Forms.Button();
            this.label_autoconnect = new System.Windows.Forms.Label();
            this.button_broadcast = new System.Windows.Forms.Button();
            this.controlComSettings1 = new Allebex.ControlComSettings();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_modbus_address)).BeginInit();
            this.SuspendLayout();
            // 
            // button_save
            // 
            this.button_save.Anchor = ( (System.Windows.Forms.AnchorStyles)( System.Windows.Forms.AnchorStyles.Right ) );
            this.button_save.Location = new System.Drawing.Point( 128, 184 );
            this.button_save.Name = "button_save";
            this.button_save.Size = new System.Drawing.Size( 100, 24 );
            this.button_save.TabIndex = 2;
            this.button_save.Text = "Сохранить";
            this.button_save.UseVisualStyleBackColor = true;
            this.button_save.Click += new System.EventHandler(this.button_save_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point( 26, 130 );
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size( 45, 13 );
            this.label1.TabIndex = 4;
            this.label1.Text = "Modbus";
            // 
            // numericUpDown_modbus_address
            // 
            this.numericUpDown_modbus_address.Location = new System.Drawing.Point( 77, 128 );
            this.numericUpDown_modbus_address.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.numericUpDown_modbus_address.Name = "numericUpDown_modbus_address";
            this.numericUpDown_modbus_address.Size = new System.Drawing.Size( 76, 20 );
            this.numericUpDown_modbus_address.TabIndex = 5;
            this.numericUpDown_modbus_address.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // button_auto
            // 
            this.button_auto.Anchor = ( (System.Windows.Forms.AnchorStyles)( System.Windows.Forms.AnchorStyles.Right ) );
            this.button_auto.Location = new System.Drawing.Point( 12, 185 );
            this.button_auto.Name = "button_auto";
            this.button_auto.Size = new System.Drawing.Size( 110, 24 );
            this.button_auto.TabIndex = 6;
            this.button_auto.Text = "Автоопределение";
            this.button_auto.UseVisualStyleBackColor = true;
            this.button_auto.Click += new System.EventHandler(this.button_auto_Click);
            // 
            // label_autoconnect
            // 
            this.label_autoconnect.AutoSize = true;
            this.label_autoconnect.Location = new System.Drawing.Point( 12, 164 );
            this.label_autoconnect.Name = "label_autoconnect";
            this.label_autoconnect.Size = new System.Drawing.Size( 37, 13 );
            this.label_autoconnect.TabIndex = 7;
            this.label_autoconnect.Text = "Текст";
            this.label_autoconnect.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label_autoconnect.Visible = false;
            // 
            // button_broadcast
            // 
            this.button_broadcast.Anchor = ( (System.Windows.Forms.AnchorStyles)( System.Windows.Forms.AnchorStyles.Right ) );
            this.button_broadcast.Location = new System.Drawing.Point( 159, 127 );
            this.button_broadcast.Name = "button_broadcast";
            this.button_broadcast.Size = new System.Drawing.Size( 73, 24 );
            this.button_broadcast.TabIndex = 8;
            this.button_broadcast.Text = "Групповая настройка";
            this.button_broadcast.UseVisualStyleBackColor = true;
            this.button_broadcast.Visible = false;
            this.button_broadcast.Click += new System.EventHandler(this.button_broadcast_Click);
            // 
            // controlComSettings1
            // 
            this.controlComSettings1.Location = new System.Drawing.Point( 12, 12 );
            this.controlComSettings1.Margin = new System.Windows.Forms.Padding( 4, 3, 4, 3 );
            this.controlComSettings1.Name = "controlComSettings1";
            this.controlComSettings1.Size = new System.Drawing.Size( 220, 110 );
            this.controlComSettings1.TabIndex = 3;
            // 
            // FormComSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size( 243, 215 );
            this.Controls.Add( this.button_broadcast );
            this.Controls.Add( this.label_autoconnect );
            this.Controls.Add( this.button_auto );
            this.Controls.Add( this.numericUpDown_modbus_address );
            this.Controls.Add( this.label1 );
            this.Controls.Add( this.button_save );
            this.Controls.Add( this.controlComSettings1 );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormComSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Настройки подключения";
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_modbus_address)).EndInit();
            this.ResumeLayout( false );
            this.PerformLayout();

        }
        #endregion
        private System.Windows.Forms.Button button_save;
        private ControlComSettings controlComSettings1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown numericUpDown_modbus_address;
        private System.Windows.Forms.Button button_auto;
        private System.Windows.Forms.Label label_autoconnect;
        private System.Windows.Forms.Button button_broadcast;
    }
}
