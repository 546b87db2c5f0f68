/*
 * The main window. It carries the service-user flag that gates range writes and a table from speed
 * codes to baud rates, and its toolbar button opens the connection dialog modally.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Allebex
{
    public partial class FormMainView : Form
    {
        // Разрешает запись диапазона измерений (ModbusOperations.WriteValueLowAndHigh)
        public bool FLAG_ZENTARIA_USER;

        public static class SpeedCodeHelper
        {
            /// <summary>
            /// Codes 0-7 follow the same order as the speed list in ControlComSettings, e.g. code 3
            /// gives 9600. An unknown code makes the indexer throw KeyNotFoundException.
            /// </summary>
            public static Dictionary<byte, int> codeToSpeed = new Dictionary<byte, int>
            {
                { 0, 1200 },
                { 1, 2400 },
                { 2, 4800 },
                { 3, 9600 },
                { 4, 19200 },
                { 5, 38400 },
                { 6, 57600 },
                { 7, 115200 }
            };
        }

        public FormMainView()
        {
            InitializeComponent();
            // Под Mono вложенное поле не получает ширину (Size) элемента панели
            tool_textbox_modbus_id.TextBox.Width = 40;
        }

        private void tool_button_com_settings_Click(object sender, EventArgs e)
        {
            using (FormComSettings formComSettings = new FormComSettings())
            {
                // The dialog is modal to this window, and using disposes it once it closes.
                formComSettings.ShowDialog(this);
            }
        }
    }
}
