namespace Allebex
{
    partial class ControlComSettings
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label_port = new System.Windows.Forms.Label();
            this.comboBox_port = new System.Windows.Forms.ComboBox();
            this.label_speed = new System.Windows.Forms.Label();
            this.comboBox_speed = new System.Windows.Forms.ComboBox();
            this.label_parity = new System.Windows.Forms.Label();
            this.comboBox_parity = new System.Windows.Forms.ComboBox();
            this.label_stopbits = new System.Windows.Forms.Label();
            this.comboBox_stopbits = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // label_port
            // 
            this.label_port.AutoSize = true;
            this.label_port.Location = new System.Drawing.Point( 3, 6 );
            this.label_port.Name = "label_port";
            this.label_port.Size = new System.Drawing.Size( 60, 13 );
            this.label_port.TabIndex = 0;
            this.label_port.Text = "Порт";
            // 
            // comboBox_port
            // 
            this.comboBox_port.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_port.Location = new System.Drawing.Point( 90, 3 );
            this.comboBox_port.Name = "comboBox_port";
            this.comboBox_port.Size = new System.Drawing.Size( 125, 21 );
            this.comboBox_port.TabIndex = 1;
            // 
            // label_speed
            // 
            this.label_speed.AutoSize = true;
            this.label_speed.Location = new System.Drawing.Point( 3, 33 );
            this.label_speed.Name = "label_speed";
            this.label_speed.Size = new System.Drawing.Size( 60, 13 );
            this.label_speed.TabIndex = 2;
            this.label_speed.Text = "Скорость";
            // 
            // comboBox_speed
            // 
            this.comboBox_speed.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_speed.Items.AddRange(new object[] {
            "1200",
            "2400",
            "4800",
            "9600",
            "19200",
            "38400",
            "57600",
            "115200"});
            this.comboBox_speed.Location = new System.Drawing.Point( 90, 30 );
            this.comboBox_speed.Name = "comboBox_speed";
            this.comboBox_speed.Size = new System.Drawing.Size( 125, 21 );
            this.comboBox_speed.TabIndex = 3;
            // 
            // label_parity
            // 
            this.label_parity.AutoSize = true;
            this.label_parity.Location = new System.Drawing.Point( 3, 60 );
            this.label_parity.Name = "label_parity";
            this.label_parity.Size = new System.Drawing.Size( 60, 13 );
            this.label_parity.TabIndex = 4;
            this.label_parity.Text = "Чётность";
            // 
            // comboBox_parity
            // 
            this.comboBox_parity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_parity.Items.AddRange(new object[] {
            "None",
            "Odd",
            "Even"});
            this.comboBox_parity.Location = new System.Drawing.Point( 90, 57 );
            this.comboBox_parity.Name = "comboBox_parity";
            this.comboBox_parity.Size = new System.Drawing.Size( 125, 21 );
            this.comboBox_parity.TabIndex = 5;
            // 
            // label_stopbits
            // 
            this.label_stopbits.AutoSize = true;
            this.label_stopbits.Location = new System.Drawing.Point( 3, 87 );
            this.label_stopbits.Name = "label_stopbits";
            this.label_stopbits.Size = new System.Drawing.Size( 60, 13 );
            this.label_stopbits.TabIndex = 6;
            this.label_stopbits.Text = "Стоп-биты";
            // 
            // comboBox_stopbits
            // 
            this.comboBox_stopbits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_stopbits.Items.AddRange(new object[] {
            "1",
            "1.5",
            "2"});
            this.comboBox_stopbits.Location = new System.Drawing.Point( 90, 84 );
            this.comboBox_stopbits.Name = "comboBox_stopbits";
            this.comboBox_stopbits.Size = new System.Drawing.Size( 125, 21 );
            this.comboBox_stopbits.TabIndex = 7;
            // 
            // ControlComSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add( this.label_port );
            this.Controls.Add( this.comboBox_port );
            this.Controls.Add( this.label_speed );
            this.Controls.Add( this.comboBox_speed );
            this.Controls.Add( this.label_parity );
            this.Controls.Add( this.comboBox_parity );
            this.Controls.Add( this.label_stopbits );
            this.Controls.Add( this.comboBox_stopbits );
            this.Name = "ControlComSettings";
            this.Size = new System.Drawing.Size( 220, 110 );
            this.ResumeLayout( false );
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label_port;
        private System.Windows.Forms.ComboBox comboBox_port;
        private System.Windows.Forms.Label label_speed;
        private System.Windows.Forms.ComboBox comboBox_speed;
        private System.Windows.Forms.Label label_parity;
        private System.Windows.Forms.ComboBox comboBox_parity;
        private System.Windows.Forms.Label label_stopbits;
        private System.Windows.Forms.ComboBox comboBox_stopbits;
    }
}
