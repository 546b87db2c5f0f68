/*
 * Starts the application. It builds the main window, restores the saved connection when its port
 * is present, sets the service-user flag from the key-file check and then runs the message loop.
 * The static fields are the state the forms and the Modbus operations share: the window, the
 * connection, the current slave address and the device feature bits.
 */
using System;
using System.Windows.Forms;

namespace Allebex
{
    public static class Program
    {
        public static FormMainView fWindow_Main;
        public static Connection hConnection;
        /// <summary>
        /// Shown in the toolbar after createConnection, and replaced by writeConnectValues with the
        /// new address.
        /// </summary>
        public static byte MODBUS_ADDRESS;
        // Биты по Utils.eDisablesFields
        public static ushort DEVICE_DISABLE_FEATURES;
        public static Utils.structDgsConfig hDgsConfig = new Utils.structDgsConfig(1);

        // Параметры подключения, полученные автоопределением или сохранённые в настройках
        public static int adress;
        public static uint speed;
        public static string stop;
        public static string paritet;
        public static string paritet2;

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            fWindow_Main = new FormMainView();

            // Восстанавливаем сохранённое подключение, если порт присутствует
            if (Utils.checkComName())
            {
                Utils.createConnection(Utils.loadComSettings());
                fWindow_Main.tool_textbox_modbus_id.Text = MODBUS_ADDRESS.ToString();
            }

            // The flag is set before Run, so it is in place before the user can trigger any write.
            fWindow_Main.FLAG_ZENTARIA_USER = Utils.checkKeyFile();

            Application.Run(fWindow_Main);
        }

        /// <summary>
        /// code: 0x00 - информация, 0x01 - режим работы, 0x02 - ошибка
        /// </summary>
        public static void printLog(string message, byte code)
        {
            // code is ignored, and every message goes to standard output.
            Console.WriteLine(message);
        }
    }
}
