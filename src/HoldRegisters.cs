/*
 * Two parallel constant tables for the sixteen configuration holding registers: the grid row of
 * each register and its Modbus address. The address is always the row index plus 4, so row 0
 * (Settings) maps to address 4 and row 15 (KoeffScale) to 19. Adding or moving a register means
 * changing both tables together.
 */
namespace Allebex
{
    /// <summary>
    /// Номера строк таблицы регистров хранения
    /// </summary>
    public static class HoldRegistersRowIndex
    {
        /// <summary>
        /// Rows run 0-15 with no gaps, matching a grid of 16 rows such as the one the write test
        /// builds.
        /// </summary>
        public const ushort Settings = 0;
        public const ushort ValueLow = 1;
        public const ushort ValueHigh = 2;
        /// <summary>
        /// ThresholdAlarm1 and ThresholdAlarm2 pair with Config_Limit1 and Config_Limit2 despite
        /// the different names.
        /// </summary>
        public const ushort ThresholdAlarm1 = 3;
        public const ushort ThresholdAlarm2 = 4;
        public const ushort Histerezis = 5;
        public const ushort TimeLimit = 6;
        public const ushort TimeReset = 7;
        public const ushort CalibMode = 8;
        public const ushort Calib_Conc = 9;
        public const ushort Calib_MagnetConc = 10;
        public const ushort Iout_Init = 11;
        public const ushort Iout_Service = 12;
        public const ushort Iout_Measure = 13;
        public const ushort DeadZone = 14;
        public const ushort KoeffScale = 15;
    }

    /// <summary>
    /// Адреса регистров хранения
    /// </summary>
    public static class HoldRegistersAddress
    {
        /// <summary>
        /// Addresses 4-19 are contiguous, and the write test expects writeHoldValues to log h4
        /// through h19 in this order.
        /// </summary>
        public const ushort Config_Settings = 4;
        public const ushort Config_ValueLow = 5;
        public const ushort Config_ValueHigh = 6;
        public const ushort Config_Limit1 = 7;
        public const ushort Config_Limit2 = 8;
        public const ushort Config_Histerezis = 9;
        public const ushort Config_TimeLimit = 10;
        public const ushort Config_TimeReset = 11;
        public const ushort Config_Calib_Mode = 12;
        public const ushort Config_Calib_Conc = 13;
        public const ushort Config_Calib_MagnetConc = 14;
        public const ushort Config_Iout_Init = 15;
        public const ushort Config_Iout_Service = 16;
        public const ushort Config_Iout_Measure = 17;
        public const ushort Config_DeadZone = 18;
        public const ushort Config_KoeffScale = 19;
    }
}
