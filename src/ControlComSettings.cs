/*
 * A user control that turns four drop-down lists (port, speed, parity, stop bits) into a
 * Utils.structComSettings and back. The constructor fills the port list from the system and
 * selects the usual defaults. getComSettings reads the shown text, and setComSettings selects
 * stored values.
 */
using System.IO.Ports;
using System.Windows.Forms;

namespace Allebex
{
    public partial class ControlComSettings : UserControl
    {
        public ControlComSettings()
        {
            InitializeComponent();
            comboBox_port.Items.AddRange(SerialPort.GetPortNames());
            // Setting SelectedIndex 0 on an empty list would throw, hence the count check.
            if (comboBox_port.Items.Count > 0) comboBox_port.SelectedIndex = 0;
            comboBox_speed.SelectedItem = "9600";
            comboBox_parity.SelectedItem = "None";
            comboBox_stopbits.SelectedItem = "1";
        }

        /// <summary>
        /// Параметры порта из списков; биты данных, таймаут и адрес остаются по умолчанию
        /// </summary>
        public Utils.structComSettings getComSettings()
        {
            Utils.structComSettings hComSettings = new Utils.structComSettings(1);
            hComSettings.sName = comboBox_port.Text;
            // The speed list holds only digit strings, so parsing the selected text gives a
            // number, e.g. "9600" gives 9600.
            hComSettings.iSpeed = uint.Parse(comboBox_speed.Text);
            hComSettings.sParity = comboBox_parity.Text;
            hComSettings.sSbits = comboBox_stopbits.Text;
            return hComSettings;
        }

        public void setComSettings(Utils.structComSettings hComSettings)
        {
            // Сохранённый порт может сейчас отсутствовать - показываем его всё равно
            if (!comboBox_port.Items.Contains(hComSettings.sName)) comboBox_port.Items.Add(hComSettings.sName);
            comboBox_port.SelectedItem = hComSettings.sName;
            // Only the port list gets a missing value added. The other lists are matched against
            // their fixed items, e.g. iSpeed 38400 selects "38400".
            comboBox_speed.SelectedItem = hComSettings.iSpeed.ToString();
            comboBox_parity.SelectedItem = hComSettings.sParity;
            comboBox_stopbits.SelectedItem = hComSettings.sSbits;
        }
    }
}
