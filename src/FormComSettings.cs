/*
 * Edits the serial connection settings and the Modbus address used by the main window, and can
 * also detect them automatically. Saving copies the values from controlComSettings1 and the
 * address box into hCom, stores them, reconnects and closes the form. Auto-detection opens the
 * port selected in the control, sends nothing, and waits up to 10 seconds for one 16-byte ASCII
 * message from the device. SerialPort_DataReceived reads that message on the serial worker thread
 * and passes it to ProcessCompleteMessage, which applies it the same way a save does. The two
 * threads share _serialPort, _dataReceivedTcs and _cts: the handler completes the wait, and the
 * finally block in button_auto_Click then closes the port.
 */
using Allebex.Properties;
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;


namespace Allebex
{

    public partial class FormComSettings : Form
    {
        /// <summary>
        /// Current settings: the default value from Utils.structComSettings(0) is replaced by the
        /// stored settings, by the control values on save, or by parsed device values after
        /// auto-detection.
        /// </summary>
        public Utils.structComSettings hCom = new Utils.structComSettings(0);
        /// <summary>
        /// Exists only during an auto-detection run; button_auto_Click creates it, and
        /// CloseSerialPortSafe disposes it and sets it to null.
        /// </summary>
        private SerialPort _serialPort;
        private StringBuilder _serialBuffer = new StringBuilder();
        /// <summary>
        /// Guards _serialBuffer, which button_auto_Click clears under this lock before each run
        /// opens the port.
        /// </summary>
        private readonly object _bufferLock = new object();
        // Отмена операции
        private System.Threading.CancellationTokenSource _cts;

        // Флаг для отслеживания завершения получения данных
        private System.Threading.Tasks.TaskCompletionSource<bool> _dataReceivedTcs;
        // Ожидаемая длина одного сообщения
        private const int MESSAGE_LENGTH = 16;
        /// <summary>
        /// When COM_NAME holds "NONE", nothing is loaded, so the control keeps its defaults and
        /// hCom stays default-constructed.
        /// </summary>
        public FormComSettings()
        {
            InitializeComponent();
            if (!Settings.Default.COM_NAME.Equals("NONE"))
            {
                hCom = Utils.loadComSettings();
                controlComSettings1.setComSettings(hCom);
                // The address box allows 0 to 255, so any byte address fits.
                numericUpDown_modbus_address.Value = hCom.iAddress;
            }
        }
        /// <summary>
        /// корректное закрытие формы без конфликтов с потоком
        /// </summary>
        /// <param name="action"></param>
        private void SafeInvoke(Action action)
        {
            // When the handle does not exist yet or the form is disposed, the action is dropped
            // without running, e.g. a serial event that arrives after the form has closed.
            if (IsHandleCreated && !IsDisposed)
            {
                // Serial events arrive on a worker thread; Invoke runs the action on the UI thread
                // and blocks the caller until it finishes.
                if (InvokeRequired)
                {
                    Invoke(action);
                }
                else
                {
                    action();
                }
            }
        }

        /// <summary>
        /// Order matters: the settings are read and saved before createConnection uses them, and
        /// the main window's Modbus id is updated before the form closes.
        /// </summary>
        public void button_save_Click(object sender, EventArgs e)
        {
            hCom = controlComSettings1.getComSettings();
            // The box limits the value to 0 to 255, so the byte cast cannot overflow.
            hCom.iAddress = (byte)numericUpDown_modbus_address.Value;
            Utils.saveComSettings(hCom);
            Utils.createConnection(hCom);
            // Обновляем главную форму
            Program.fWindow_Main.tool_textbox_modbus_id.Text = hCom.iAddress.ToString();
            // Закрываем диалоговое окно
            this.Close();
        }

        /// <summary>
        /// обработчик кнопки автоопределения параметров подключения
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void button_auto_Click(object sender, EventArgs e)
        {
            // The code only listens after this, so the message must come from the device itself,
            // which the prompt asks the user to trigger by restarting it.
            if (MessageBox.Show("Убедитесь, что подключено только один прибор, " +
                               "затем перезагрузите устройство после нажатия кнопки <Да>",
                               "Подтвердите",
                               MessageBoxButtons.YesNo,
                               MessageBoxIcon.Question) == DialogResult.No)
            {
                return;
            }

            // New objects for each run, so a result or a cancellation left over from an earlier
            // run cannot end this wait.
            _cts = new CancellationTokenSource();
            _dataReceivedTcs = new TaskCompletionSource<bool>();

            try
            {
                // Блокируем UI
                this.Cursor = Cursors.WaitCursor;
                // Runs on the UI thread here, so SafeInvoke calls the action directly.
                SafeInvoke(() =>
                {
                    label_autoconnect.Visible = true;
                    label_autoconnect.Text = "Переподключите устройство";
                    button_auto.Enabled = false;
                    button_save.Enabled = false;
                });

                // Инициализация порта
                _serialPort = new SerialPort();
                // Used only to check that some port exists; the port that is opened is the one
                // chosen in the control.
                string[] availablePorts = SerialPort.GetPortNames();

                if (availablePorts.Length == 0)
                {
                    SafeInvoke(() =>
                    {
                        MessageBox.Show("Доступные COM-порты не найдены.", "Ошибка",
                                       MessageBoxButtons.OK, MessageBoxIcon.Error);
                        label_autoconnect.Text = "Нет портов";
                        button_auto.Enabled = true;
                        button_save.Enabled = true;
                    });
                    // The finally block still runs after this return, disposing the unopened port
                    // and _cts.
                    return;
                }

                _serialPort.PortName = controlComSettings1.getComSettings().sName;
                // Fixed at 9600 baud, 8 data bits, no parity and one stop bit; only PortName comes
                // from the control.
                _serialPort.BaudRate = 9600;
                _serialPort.Parity = Parity.None;
                _serialPort.DataBits = 8;
                _serialPort.StopBits = StopBits.One;
                _serialPort.Handshake = Handshake.None;
                // ReadTimeout limits each ReadByte call in SerialPort_DataReceived to one second.
                _serialPort.ReadTimeout = 1000;
                _serialPort.WriteTimeout = 1000;
                _serialPort.DataReceived += SerialPort_DataReceived;

                lock (_bufferLock)
                {
                    _serialBuffer.Clear();
                }

                // Открываем порт            
                _serialPort.Open();

                // Ожидаем данные с таймаутом 10 секунд
                bool dataReceivedSuccesfully = await WaitForDataWithTimeoutAsync(
                    TimeSpan.FromSeconds(10), _cts.Token);

                // False also comes from a parse failure, because the handler then completes the
                // task with false, so the label shows the timeout text in that case as well.
                if (!dataReceivedSuccesfully)
                {
                    SafeInvoke(() =>
                    {
                        label_autoconnect.Text = "Таймаут ожидания данных";
                        label_autoconnect.Visible = true;
                        button_auto.Enabled = true;
                        button_save.Enabled = true;
                    });
                }
            }
            catch (Exception ex)
            {
                // Catches failures from Open, such as a busy or missing port, along with anything
                // else thrown in the try block.
                SafeInvoke(() =>
                {
                    MessageBox.Show("Ошибка при автоопределении: " + ex.Message, "Ошибка",
                                   MessageBoxButtons.OK, MessageBoxIcon.Error);
                    label_autoconnect.Text = "Ошибка";
                    label_autoconnect.Visible = true;
                    button_auto.Enabled = true;
                    button_save.Enabled = true;
                });
            }
            finally
            {
                // Runs after success, timeout, error and the early return alike.
                CloseSerialPortSafe();
                this.Cursor = Cursors.Default;
            }
        }
        /// <summary>
        /// Re-invokes itself on the UI thread first, so the port is only closed and disposed there.
        /// </summary>
        private void CloseSerialPortSafe()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new System.Action(CloseSerialPortSafe));
                return;
            }

            try
            {
                if (_serialPort != null)
                {
                    // Отписываемся от событий
                    _serialPort.DataReceived -= SerialPort_DataReceived;

                    // Очищаем буферы
                    try
                    {
                        // These throw when the port is not open; the empty catch ignores that so
                        // the close still proceeds.
                        _serialPort.DiscardInBuffer();
                        _serialPort.DiscardOutBuffer();
                    }
                    catch { }

                    // Закрываем порт если он открыт
                    if (_serialPort.IsOpen)
                    {
                        // Используем таймаут для закрытия порта
                        System.Console.WriteLine("Попытка закрыть порт...");

                        // Создаем поток для закрытия порта с таймаутом
                        System.Threading.Thread closeThread = new System.Threading.Thread(() =>
                        {
                            // Close runs on its own thread, so a port that hangs can be waited on
                            // for a limited time only.
                            try
                            {
                                _serialPort.Close();
                                System.Console.WriteLine("Порт закрыт успешно");
                            }
                            catch (System.Exception ex)
                            {
                                System.Console.WriteLine("Ошибка при закрытии порта: " + ex.Message);
                            }
                        });

                        // The caller waits up to 2000 ms for this thread before falling back to
                        // closing the base stream.
                        closeThread.Start();

                        // Ждем завершения не более 2 секунд
                        if (!closeThread.Join(2000))
                        {
                            System.Console.WriteLine("Таймаут при закрытии порта - принудительное завершение");
                            // Принудительно закрываем
                            try
                            {
                                // Fallback used when Close did not finish within two seconds.
                                _serialPort.BaseStream.Close();
                            }
                            catch { }
                        }
                    }

                    // Освобождаем ресурсы порта
                    _serialPort.Dispose();
                    // Cleared so SerialPort_DataReceived and OnFormClosing skip a disposed port.
                    _serialPort = null;
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Ошибка при закрытии порта: " + ex.Message);
            }
            finally
            {
                // Гарантированно освобождаем ресурсы
                _cts?.Dispose();
                // The finally block disposes _cts even when no port exists.
                System.Console.WriteLine("Ресурсы освобождены");
            }
        }

        /// <summary>
        /// Асинхронное ожидание данных в процессе использует два задания: асинхронное ожидание получения данных и задержка по таймауту.
        /// Задачи проверяются на завершение через  Task.WhenAny()
        /// Если события получения данных появилось раньше - вывод TRUE (успешное ожидание)
        /// Если произошел тайм-аут - вывод FALSE (таймаут)
        /// </summary>
        /// <param name="timeout"></param> устанавливаемый таймаут
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async Task<bool> WaitForDataWithTimeoutAsync(TimeSpan timeout, CancellationToken cancellationToken)
        {
            // Создаем задачу для timeout
            Task timeoutTask = Task.Delay(timeout, cancellationToken);

            // Ждем завершения ЛЮБОЙ из задач
            var completedTask = await Task.WhenAny(_dataReceivedTcs.Task, timeoutTask);

            // Определяем причину завершения
            if (completedTask == _dataReceivedTcs.Task)
            {
                // Данные получены - отменяем задачу тайм-аута
                _cts.Cancel();
                // The task has already completed, so await returns its value at once: true after a
                // parsed message, false after a parse failure.
                return await _dataReceivedTcs.Task;
            }
            else
            {
                // Тайм-аут - возвращаем false
                return false;
            }
        }
        /// <summary>
        /// Обработчик данных приходящих от подключенного прибора через ком-порт в фоновом режиме
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Raised on a serial worker thread, not the UI thread.
            try
            {
                if (_serialPort == null || !_serialPort.IsOpen)
                    return;

                // One message is exactly MESSAGE_LENGTH (16) bytes.
                byte[] rxBytes = new byte[MESSAGE_LENGTH];

                // ждем пока не получим 16 байт с последовательного порта
                while (_serialPort.BytesToRead < MESSAGE_LENGTH)
                {

                }
                // Each ReadByte can throw TimeoutException after 1000 ms; the catch below reports
                // it.
                for (int i = 0; i < MESSAGE_LENGTH; i++)
                {
                    rxBytes[i] = (byte)_serialPort.ReadByte();
                }
                // теперь у нас может быть сообщение , можно декодировать
                string newData = Encoding.ASCII.GetString(rxBytes);
                // Bytes are decoded as ASCII, so any value above 127 becomes '?'.
                ProcessCompleteMessage(newData);
            }
            catch (Exception ex)
            {
                SafeInvoke(() =>
                {
                    MessageBox.Show("Ошибка при обработке данных: " + ex.Message, "Ошибка",
                                   MessageBoxButtons.OK, MessageBoxIcon.Error);
                });
            }
        }
        /// <summary>
        /// Основной обработчик полученных данных с прибора
        /// </summary>
        /// <param name="message"></param>
        private void ProcessCompleteMessage(string message)
        {
            try
            {
                // Logs the raw message to the console.
                System.Console.WriteLine($"Получено сообщение: {message}");

                // Разбираем сообщение на поля
                string[] fields = message.Trim().Split('-');
                // Example: "0017-9600-1-EVE " (16 bytes) trims and splits into "0017", "9600", "1"
                // and "EVE". With fewer than four fields nothing is set and the task is not
                // completed, so the wait ends at the 10-second timeout.
                if (fields.Length >= 4)
                {
                    // Leading zeros are removed before parsing, so "0017" gives 17; an address of
                    // only zeros leaves an empty string, and the FormatException branch handles
                    // that.
                    Program.adress = int.Parse(fields[0].TrimStart('0'));
                    Program.speed = uint.Parse(fields[1]);
                    Program.stop = fields[2];
                    Program.paritet = fields[3].Trim();

                    // Maps the device's three-letter parity code to the name used in hCom.sParity;
                    // any unknown code maps to "None".
                    switch (Program.paritet)
                    {
                        case "NON":
                            Program.paritet2 = "None";
                            break;
                        case "ODD":
                            Program.paritet2 = "Odd";
                            break;
                        case "EVE":
                            Program.paritet2 = "Even";
                            break;
                        default:
                            Program.paritet2 = "None";
                            break;
                    }
                    // обновляем интерфейс в главном потоке
                    SafeInvoke(() =>
                    {
                        // Runs on the UI thread while the serial thread waits in Invoke, so
                        // _serialPort is still open and PortName can be read.
                        try
                        {
                            label_autoconnect.Text = "Данные получены";
                            label_autoconnect.Visible = true;

                            hCom.sName = _serialPort.PortName;
                            hCom.sParity = Program.paritet2;
                            hCom.iSpeed = Program.speed;
                            hCom.sSbits = Program.stop;
                            // In the default unchecked context an address above 255 wraps, e.g.
                            // 300 becomes 44.
                            hCom.iAddress = (byte)Program.adress;

                            controlComSettings1.setComSettings(hCom);
                            numericUpDown_modbus_address.Value = hCom.iAddress;
                            Program.fWindow_Main.tool_textbox_modbus_id.Text = hCom.iAddress.ToString();
                            // Same save-and-reconnect sequence as button_save_Click, but the form
                            // stays open.
                            Utils.saveComSettings(hCom);
                            Utils.createConnection(hCom);

                            label_autoconnect.Text = "Готово";

                            button_auto.Enabled = true;
                            button_save.Enabled = true;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Ошибка при обновлении UI: " + ex.Message);
                        }
                    });

                    // Успешное завершение - сигнализируем
                    _dataReceivedTcs?.TrySetResult(true);
                    // The result is set before cancelling because a cancelled Task.Delay also ends
                    // the wait, and that case would be read as a timeout.
                    _cts?.Cancel();
                }
            }
            catch (FormatException)
            {
                // Thrown by int.Parse or uint.Parse when a field is not a number.
                SafeInvoke(() =>
                {
                    label_autoconnect.Text = "Ошибка формата данных";
                    label_autoconnect.Visible = true;
                });
                // Completing the task with false ends the wait right away instead of after 10
                // seconds.
                _dataReceivedTcs?.TrySetResult(false);
                _cts?.Cancel();
            }
            catch (Exception ex)
            {
                SafeInvoke(() =>
                {
                    MessageBox.Show("Ошибка обработки сообщения: " + ex.Message, "Ошибка",
                                   MessageBoxButtons.OK, MessageBoxIcon.Error);
                });
                _dataReceivedTcs?.TrySetResult(false);
                _cts?.Cancel();
            }
        }

        /// <summary>
        /// Stops a run that is still in progress when the form closes; _serialPort is disposed here
        /// but not set to null.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (_serialPort != null)
            {
                _serialPort.DataReceived -= SerialPort_DataReceived;
                if (_serialPort.IsOpen)
                    _serialPort.Close();
                _serialPort.Dispose();
            }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Opens FormBroadcast as a modal dialog; the designer creates this button hidden.
        /// </summary>
        private void button_broadcast_Click(object sender, EventArgs e)
        {
            FormBroadcast formBroadcast = new FormBroadcast();
            formBroadcast.ShowDialog();
        }
    }
}
