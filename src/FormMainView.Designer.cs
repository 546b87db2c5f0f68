namespace Allebex
{
    partial class FormMainView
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
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tool_button_com_settings = new System.Windows.Forms.ToolStripButton();
            this.tool_textbox_modbus_id = new System.Windows.Forms.ToolStripTextBox();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tool_button_com_settings,
            this.tool_textbox_modbus_id});
            this.toolStrip1.Location = new System.Drawing.Point( 0, 0 );
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size( 640, 25 );
            this.toolStrip1.TabIndex = 0;
            // 
            // tool_button_com_settings
            // 
            this.tool_button_com_settings.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tool_button_com_settings.Name = "tool_button_com_settings";
            this.tool_button_com_settings.Size = new System.Drawing.Size( 140, 22 );
            this.tool_button_com_settings.Text = "Настройки подключения";
            this.tool_button_com_settings.Click += new System.EventHandler(this.tool_button_com_settings_Click);
            // 
            // tool_textbox_modbus_id
            // 
            this.tool_textbox_modbus_id.Name = "tool_textbox_modbus_id";
            this.tool_textbox_modbus_id.Size = new System.Drawing.Size( 40, 25 );
            // 
            // FormMainView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size( 640, 400 );
            this.Controls.Add( this.toolStrip1 );
            this.Name = "FormMainView";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Allebex";
            this.toolStrip1.ResumeLayout( false );
            this.toolStrip1.PerformLayout();
            this.ResumeLayout( false );
            this.PerformLayout();

        }
        #endregion
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton tool_button_com_settings;
        public System.Windows.Forms.ToolStripTextBox tool_textbox_modbus_id;
    }
}
