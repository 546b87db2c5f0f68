/*
 * Holds the shared constants, display tables and register layouts for talking to a gas detector
 * module over a serial line, along with helpers that use them. The enums give numeric codes for
 * settings, states and commands. Parallel string lists turn those same numbers into labels by
 * index, so each enum and its list must keep the same order. The structs mirror blocks of device
 * registers and are grouped in sPassport: GetPassport fills one from Program.hDgsConfig, and
 * SavePassport and LoadPassport move it to and from XML. Port settings flow between
 * Properties.Settings.Default, the Program globals and a SerialPort built by createConnection,
 * while checkKeyFile and AddServiceCounter lower and raise a stored service-run counter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Allebex
{
    /// <summary>
    /// Every member is static, and the lists are public mutable fields shared by the whole process,
    /// so a change made through one caller is seen by all others.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Members take the implicit values 0 to 12, which are the positions of their text in
        /// listStatusMipex and in the first thirteen entries of listSensorStatus.
        /// </summary>
        public enum StatusMessages
        {
            STATUS_BIT_MAIN_INIT,       // Инициализация модуля
            STATUS_BIT_MAIN_RUN,        // Модуль работает
            STATUS_BIT_MAIN_MODE,       // Сервисный режим
            STATUS_BIT_MAIN_ERROR,      // Признак наличия какой либо неисправности
            STATUS_BIT_ERROR_OVER,      // Превышение 1.25В
            STATUS_BIT_ERROR_LMP,       // ОУ не на связи
            STATUS_BIT_ERROR_STLM,      // Датчик температуры не на связи
            STATUS_BIT_ERROR_ADS,       // АЦП не отвечает
            STATUS_BIT_ERROR_STU_3V,    // Напряжение 3 вольта не в допуске
            STATUS_BIT_ERROR_STU_5V,    // Напряжение 5 вольт не в допуске
            STATUS_BIT_ERROR_STU_HEAT,  // Напряжение питания термоэлектрического модуля не в допуске
            STATUS_BIT_ERROR_STU_BRIDGE,// Напряжение нагревателя измерительного моста не в допуске
            STATUS_BIT_NO_SENSOR        // Сенсор не подключен
        };

        /// <summary>
        /// Values 0 to 3 are the positions of the labels in listRn, so the enum and that list must
        /// stay in the same order.
        /// </summary>
        public enum eRLoad
        {
            RLOAD_10R = 0, //значение РН
            RLOAD_33R = 1,
            RLOAD_50R = 2,
            RLOAD_100R = 3
        }

        /// <summary>
        /// Values 0 to 7 match positions in listKy; for example GAIN_7k = 3 selects the label "7k".
        /// </summary>
        public enum eGain
        {
            GAIN_ExtR = 0,
            GAIN_2_75k = 1,
            GAIN_3_5k = 2,
            GAIN_7k = 3,
            GAIN_14k = 4,
            GAIN_35k = 5,
            GAIN_120k = 6,
            GAIN_350k = 7
        }

        /// <summary>
        /// Values are positions, not percents: BIAS_4 is 3 and maps to listBias[3], "4%". After
        /// BIAS_2, each value step adds two percent.
        /// </summary>
        public enum eBias
        {
            BIAS_0 = 0, //уровень смещения в процентах
            BIAS_1 = 1,
            BIAS_2 = 2,
            BIAS_4 = 3,
            BIAS_6 = 4,
            BIAS_8 = 5,
            BIAS_10 = 6,
            BIAS_12 = 7,
            BIAS_14 = 8,
            BIAS_16 = 9,
            BIAS_18 = 10,
            BIAS_20 = 11,
            BIAS_22 = 12,
            BIAS_24 = 13
        }

        /// <summary>
        /// Sign that goes with the bias magnitude chosen from eBias.
        /// </summary>
        public enum eBiasSign
        {
            Negative = 0, // напряжение смещения отрицательно
            Positive = 1 // напряжение смещения положительно
        }

        /// <summary>
        /// Values 0 to 3 index listIntZ, so INTZ_ByPass = 3 lines up with its bypass label.
        /// </summary>
        public enum eZeroOffset
        {
            INTZ_20 = 0,
            INTZ_50 = 1,
            INTZ_67 = 2,
            INTZ_ByPass = 3
        }

        public enum eVrefSource
        {
            REF_SRC_Int = 0, // внутренний Vref
            REF_SRC_Ext = 1 // внешний Vref REF102
        }

        public enum eFET
        {
            Disabled = 0,
            Enabled = 1
        }

        /// <summary>
        /// Values are bit numbers, not masks: isOptosense = 4 is passed as the bit argument to
        /// BitOperations.getBit on Program.DEVICE_DISABLE_FEATURES in shortArrToAscii_Subscript.
        /// </summary>
        public enum eDisablesFields
        {
            DISABLE_20mA = 0,
            DISABLE_Conc_mg = 1,
            DISABLE_HiRange = 2,
            DISABLE_Tables = 3,
            isOptosense = 4
        }

        /// <summary>
        /// Text for the StatusMessages members, looked up by enum value, so entry 5 belongs to
        /// STATUS_BIT_ERROR_LMP. It must keep thirteen entries in enum order.
        /// </summary>
        public static List<string> listStatusMipex = new List<string>
        {
            "Инициализация модуля", //INIT
            "Рабочий цикл запущен", //RUN
            "Сервисный режим", //SERVICE 
            "Признак наличия каких либо неисправностей", //ERROR
            "Превышение сигнала",
            "Нет связи с ОУ",
            "Нет связи с датчиком температуры",
            "Нет связи с АЦП",
            "Питание 3.3В не в допуске",
            "Питание 5.0В не в допуске (внешнее)",
            "Питание нагревателя не в допуске",
            "Питание измерительного моста не в допуске",
            "Нет подключенного сенсора либо сенсор повреждён"
        };

        /// <summary>
        /// Sixteen labels indexed 0 to 15. The first thirteen repeat listStatusMipex, and position
        /// 14 is an empty string, so looking up that index yields blank text rather than an
        /// exception.
        /// </summary>
        public static List<string> listSensorStatus = new List<string>
        {
             "Инициализация модуля", // 0
             "Рабочий цикл запущен", // 1
             "Cервисный режим", // 2
             "Признак наличия каких либо неисправностей", // 3
             "Превышение сигнала", // 4
             "Нет связи с ОУ", // 5
             "Нет связи с датчиком температуры", // 6
             "Нет связи с АЦП", // 7
             "Питание 3.3В не в допуске", // 8
             "Питание 5.0В не в допуске (внешнее)", // 9
             "Питание нагревателя не в допуске", // 10
             "Питание измерительного моста не в допуске", // 11
             "Нет подключенного сенсора либо сенсор повреждён", // 12
             "Проблемы с памятью AT25", // 13
             "", // 14 
             "Питание ФИД включено" // 15
        };

        /// <summary>
        /// Replacement characters for shortArrToAscii_Subscript. Positions 0 and 1 hold plain x and
        /// y, and positions 2 to 11 hold the Unicode subscript digits U+2080 to U+2089, so digit d
        /// sits at position d + 2.
        /// </summary>
        public static List<char> listSubscriptLetters = new List<char>
        {
            'x',
            'y',
            '\x2080',
            '\x2081',
            '\x2082',
            '\x2083',
            '\x2084',
            '\x2085',
            '\x2086',
            '\x2087',
            '\x2088',
            '\x2089'
        };

        /// <summary>
        /// Single-byte codes that shortArrToAscii_Subscript swaps for characters from
        /// listSubscriptLetters. All are below 0x20, so none collides with a printable ASCII byte.
        /// The values aren't in digit order, so each is matched by its own case.
        /// </summary>
        public enum eSubscriptCode
        {
            SubscriptX = 0x7, // x
            SubscriptY = 0x8, // y
            Subscript0 = 0x1D,  // ₀
            Subscript1 = 0x1C, // ₁
            Subscript2 = 0xC,  // ₂
            Subscript3 = 0xE,  // ₃
            Subscript4 = 0x9,  // ₄
            Subscript5 = 0x10,  // ₅
            Subscript6 = 0x14,  // ₆
            Subscript7 = 0x15,  // ₇
            Subscript8 = 0x17,  // ₈
            Subscript9 = 0x1A, // ₉
        }

        /// <summary>
        /// Labels looked up by position. Positions 0 to 2 share one label, and the formulas already
        /// contain the subscript digits that listSubscriptLetters provides.
        /// </summary>
        public static List<String> listGasType = new List<String>()
        {
            "Польз.",
            "Польз.",
            "Польз.",
            "CxHy",
            "O₂",
            "Cl₂",
            "CO",
            "H₂S",
            "NO₂",
            "NO",
            "SO₂",
            "Cl",
            "HN",
            "NH₃",
            "CO₂",
            "Hx",
            "O₃",
            "O₂",
        };

        /// <summary>
        /// Implicit values 0 to 11 in declaration order; inserting a member shifts every later
        /// value.
        /// </summary>
        public enum eGasType
        {
            Польз_Пеллистор = 0,
            Польз_Электрохимия,
            Польз_Кислород,
            Газ_CH,
            Газ_O2,
            Газ_H2S,
            Газ_NO,
            Газ_NO2,
            Газ_CL2,
            Газ_NH3,
            Газ_CO,
            Газ_CO2
        }

        /// <summary>
        /// Sixteen labels indexed 0 to 15 by position, each with its index written beside the text.
        /// </summary>
        public static List<String> listStatus = new List<String>()
        {
            "Всегда 0",                                 // 0
            "Порог 1",                                  // 1
            "Порог 2",                                  // 2
            "Отсутствует сенсор либо он повреждён",     // 3
            "Режим \"Обслуживание\"",                   // 4
            "Превышение сигнала",                       // 5
            "Идёт инициализация модуля",                // 6
            "Cервисный режим",                          // 7
            "Предупреждение",                           // 8
            "Нет связи с сенсором",                     // 9
            "Авария",                                  // 10
            "Не соответствует UID микроконтроллера",    // 11
            "Не соответствует UID сенсора",             // 12
            "DAC. Нет связи",                           // 13
            "DAC. Не устанавливается ток. Возможно обрыв линии", //14
            "Признак наличия магнита"                   // 15
        };

        /// <summary>
        /// Ten unit labels looked up by position.
        /// </summary>
        public static List<string> listUnits = new List<string>()
        {
            "%Об.д",
            "PPM",
            "PPB",
            "%НКПР",
            "G_CM3",
            "uG_M3",
            "мкг/м3",
            "млн-1",
            "%VOL",
            "мг/м3",
        };

        /// <summary>
        /// Implicit values 0 to 8 in declaration order.
        /// </summary>
        public enum eUnitsDGS 
        {
            Об_Д = 0,
            PPM,
            PPB,
            НКПР,
            G_CM3,
            uG_M3,
            млн_1,
            VOL,
            LEL
        }

        /// <summary>
        /// Labels for eGain by value; index 0 is the external-resistance setting, marked as the
        /// default.
        /// </summary>
        public static List<string> listKy = new List<string>()
        {
            "External resistance (default)",
            "2.75k",
            "3.5k",
            "7k",                    
            "14k",                    
            "35k",                    
            "120k",                    
            "350k" 
        };

        /// <summary>
        /// Labels for eRLoad by value; index 3, RLOAD_100R, is the one marked as default.
        /// </summary>
        public static List<string> listRn = new List<string>()
        {
            "10R",
            "33R",
            "50R",
            "100R (default)"
        };

        /// <summary>
        /// Fourteen labels indexed by eBias value, 0 to 13, with index 0 marked as default.
        /// </summary>
        public static List<string> listBias = new List<string>()
        {
            "0% (default)",
            "1%",
            "2%",
            "4%",
            "6%",
            "8%",
            "10%",
            "12%",
            "14%",
            "16%",
            "18%",
            "20%",
            "22%",
            "24%"
        };

        /// <summary>
        /// Labels for eZeroOffset by value, 0 to 3.
        /// </summary>
        public static List<string> listIntZ = new List<string>()
        {
            "20%",
            "50%",
            "67%",
            "ByPass для O2"
        };

        /// <summary>
        /// Labels for eModeSensor in value order, 0 to 5.
        /// </summary>
        public static List<string> listMode = new List<string>()
        {
            "Deep Sleep",
            "2-lead ground referred galvanic cell",
            "Standby",
            "3-lead amperometric cell",
            "Temperature measurement (TIA OFF)",
            "Temperature measurement (TIA ON)"
        };

        public enum eModeSensor
        {
            MODE_Sleep = 0,
            MODE_2Lead = 1,
            MODE_Standby = 2,
            MODE_3Lead = 3,
            MODE_Temp_Mess1 = 4,
            MODE_Temp_Mess2 = 5
        }

        /// <summary>
        /// Codes 0 to 18 run consecutively, then LED_ON, LED_OFF and FAILED jump to 0x62, 0x63 and
        /// 0x64 (98 to 100), leaving 19 to 97 unused.
        /// </summary>
        public enum eCodeReport
        {
            READED_INPUT = 0,
            CONNECTED = 1,
            READED_CONFIG = 2,
            WRITED_CONNECTION = 3,
            WRITED_SERIAL = 4,
            WRITED_PARAMS = 5,
            WRITED_ALL = 6,
            CHANGED_MODE = 7,
            CAL_START_4mA = 8,
            CAL_START_20mA = 9,
            CAL_END_4mA = 10,
            CAL_END_20mA = 11,
            CAL_TEST_4mA = 12,
            CAL_TEST_20mA = 13,
            CAL_TEST_XmA = 14,
            CAL_TEST_CANCEL = 15,
            CAL_START_C = 16,
            CAL_END_C = 17,
            SAVE_UIDS = 18,

            LED_ON = 0x62,
            LED_OFF = 0x63,
            FAILED = 0x64

        }

        /// <summary>
        /// Port settings carried between Properties.Settings.Default and createConnection. sParity
        /// must be a Parity enum name, and sSbits must be "1", "1.5" or "2" for createConnection to
        /// map it to a real stop-bit count.
        /// </summary>
        public struct structComSettings
        {
            public string sName;
            public uint iSpeed;
            public string sParity;
            public string sSbits;
            public byte iDatabits;
            public ushort iTimeout_msec;
            public byte iAddress;

            /// <summary>
            /// The byte argument is ignored; it only selects this constructor, which fills 9600
            /// baud, 8 data bits, one stop bit, no parity, a 1000 ms timeout and address 1. By
            /// contrast, default(structComSettings) leaves the strings null and the numbers zero.
            /// </summary>
            public structComSettings(byte n)
            {
                sName = "None";
                iSpeed = 9600;
                sParity = "None";
                sSbits = "1";
                iDatabits = 8;
                iTimeout_msec = 1000;
                iAddress = 1;
            }
        }

        public enum eSensorType
        {
            Отключен = 0,
            Электрохимия = 1,
            Электрохимия_O2 = 2,
            Пеллистор = 3,
            Мипекс = 4,
            Фид = 5,
            Динамент = 6,
            Хладон = 7,
            SGX = 8
        };

        /// <summary>
        /// Seventeen 16-bit fields in register order. With sequential layout and Pack = 1, the
        /// unmanaged size is 17 × 2 = 34 bytes with no padding, so the field order is the layout
        /// and must not change.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct structSensorUsage               // ДАТЧИК: ОСВНОВНЫЕ параметры
        {
            public ushort Value; //показания 
            public ushort State; //код состояния сенсора
            public ushort Temp; //температура сенсора, на котором установлен датчик
            public ushort U_3V; //Измеряемое напряжение 3.3В
            public ushort U_5V; //Измеряемое напряжение 5.0В
            public ushort U_Sens; //Измеряемое напряжение 1.25В
            public ushort U_Bridge1; //Напряжение моста 1 (выход для датчика, имеющего нагревательную спираль, режим 2-х проводной схемы)
            public ushort U_Bridge2; //Напряжение моста 2 (работает в режиме 3-х проводной схемы)
            public ushort U_Pellistor; //Напряжение на нагревателе пеллистора
            public ushort U_Heat; //Измеряемое напряжение нагревателя
            public ushort ADC_Lo;
            public ushort ADC_Hi;
            public ushort Work_Time1; //Суммарное время наработки, час 1
            public ushort Work_Time2; //Суммарное время наработки, час 2
            public ushort Work_Conc1; //Пороговое значение 1, (в случае газового датчика в единицах измерения концентрации)
            public ushort Work_Conc2; //Пороговое значение 2, (в случае газового датчика в единицах измерения концентрации)
            public ushort Diskret; //Дискретность значений, в единицах измерения концентрации

            /// <summary>
            /// The byte argument is ignored; every field is set to zero, the same result as
            /// default(structSensorUsage).
            /// </summary>
            public structSensorUsage(byte n)
            {
                Value = 0;
                State = 0;
                Temp = 0;
                U_3V = 0;
                U_5V = 0;
                U_Sens = 0;
                U_Bridge1 = 0;
                U_Bridge2 = 0;
                U_Pellistor = 0;
                U_Heat = 0;
                ADC_Lo = 0;
                ADC_Hi = 0;
                Work_Time1 = 0;
                Work_Time2 = 0;
                Work_Conc1 = 0;
                Work_Conc2 = 0;
                Diskret = 0;
            }
        };

        /// <summary>
        /// Unlike structSensorUsage, this struct holds array fields (Serial, Type, Ver_SW). These
        /// are references, so they are null unless the constructor creates them, and copying the
        /// struct shares the same arrays.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct structMipexUsage         // ДАТЧИК: ТОЛЬКО для ИК
        {
            public ushort Termo; //реальная температура сенсора, оС
            public ushort St; //Мипекс Температура, оС
            public ushort Us; //Абсолютное выходное напряжение 
            public ushort Uref; //Абсолютное выходное напряжение для справки
            public ushort S;
            public ushort Stz; //Калибровочный коэффициент для термокомпенсированного ФИД
            public ushort Stzkt; //Калибровочный коэффициент для термокомпенсированного ФИД без диодной компенсации
            public ushort Conc1; //Минимальная детектируемая концентрация, ppm
            public ushort Conc; //откалиброванная концентрация, ppm
            public ushort Status; //Слово статуса
            public ushort[] Serial; //серийный номер сенсора
            public ushort Character; //первый байт
            public ushort[] Type; //тип компонента 
            public ushort[] Ver_SW; //версия ПО сенсора
            public ushort Serial_Hi;
            public ushort Serial_Lo;

            /// <summary>
            /// Allocates Serial, Type and Ver_SW with 4, 3 and 6 elements; all other fields start
            /// at zero.
            /// </summary>
            public structMipexUsage(byte n)
            {
                Termo = 0;
                St = 0;
                Us = 0;
                Uref = 0;
                S = 0;
                Stz = 0;
                Stzkt = 0;
                Conc1 = 0;
                Conc = 0;
                Status = 0;
                Serial = new ushort[4];
                Character = 0;
                Type = new ushort[3];
                Ver_SW = new ushort[6];
                Serial_Hi = 0;
                Serial_Lo = 0;
            }
        };

        /// <summary>
        /// Two numbered blocks in one struct: the Config_ and CorrectTable_ fields run from 1 to
        /// 129, then the Input_ fields restart at 1 and go to 32, followed by the Hold_ fields 33
        /// to 35. Each array spans the numbers beside it; for example, Config_About 22-29 is 8
        /// words and CorrectTable_Linear 97-128 is 32 words. The two int fields each cover two
        /// numbers.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct structDgsConfig               // Настройки
        {
            public ushort Config_ID;                        //1
            public ushort Config_RS_AddressAndSpeed;        //2
            public ushort Config_HART_Address;              //3
            public ushort Config_State;                     //4
            public ushort Config_Settings;                  //5
            public ushort Config_ValueLow;                  //6
            public ushort Config_ValueHigh;                 //7
            public ushort Config_Limit1;                    //8
            public ushort Config_Limit2;                    //9
            public ushort Config_Histerezis;                //10
            public ushort Config_TimeLimit;                 //11
            public ushort Config_TimeReset;                 //12
            public ushort Config_Calib_Mode;                //13
            public ushort Config_Calib_Conc;                //14
            public ushort Config_Calib_MagnetConc;          //15
            public ushort Config_Iout_Init;                 //16
            public ushort Config_Iout_Service;              //17
            public ushort Config_Iout_Measure;              //18
            public ushort Config_DeadZone;                  //19
            public ushort Config_KoeffScale;                //20
            public ushort Config_KoeffScale_Sensor;         //21
            public ushort[] Config_About;                   //22-29
            public ushort Config_SensorType;                //30
            public ushort Config_Ky_Rn;                     //31
            public ushort Config_Bias;                      //32
            public ushort Config_ADC_Lo;                    //33
            public ushort Config_ADC_Hi;                    //34
            public ushort Config_Source_IntZ;               //35
            public ushort Config_Mode_FET;                  //36
            public ushort[] Config_GasName;                 //37-44

            public ushort Config_Serial_Lo;                 //45
            public ushort Config_Serial_Hi;                 //46

            /// <summary>
            /// Numbers 47 to 59 give 13 words, the size the constructor allocates.
            /// </summary>
            public ushort[] Config_CorrectZero;             //47-59
            public int Config_Point20mA;                    //60-61
            public int Config_RangeMeasure;                 //62-63
            public ushort Config_NowADC;                    //64

            public ushort[] CorrectTable_TempZero;           //65-80
            public ushort[] CorrectTable_TempConc;           //81-96

            public ushort[] CorrectTable_Linear;             //97-128
            public ushort Config_Unit_Mode;                  //129


            public ushort Input_DeviceID;                    //1
            public ushort Input_Serial_Lo;                    //2
            public ushort Input_Serial_Hi;                    //3
            public ushort Input_Version_Software;            //4
            public ushort Input_Version_Build;               //5
            public ushort Input_I_out;                       //6
            public ushort Input_State_Lo;                    //7
            public ushort Input_State_Hi;                    //8
            public ushort Input_Temp;                        //9
            public ushort Input_Sensor_Temp;                 //10
            public ushort Input_Sensor_Type;                 //11
            public ushort Input_Sensor_Conc;                 //12
            public ushort Input_Sensor_State;                //13
            public ushort Input_Sensor_Version_Software;     //14
            public ushort Input_Sensor_Version_Build;        //15
            public ushort Input_Sensor_LevelConnect;         //16
            public ushort Input_Sensor_Unit;                 //17
            public ushort Input_U_24V;                       //18
            public ushort Input_U_3V;                        //19
            public ushort Input_U_5V;                        //20
            public ushort Input_U_heat;                      //21
            public ushort Input_I_out_A;                     //22
            public ushort Input_U_out_V;                     //23
            public ushort Input_DAC_Status;                  //24
            public ushort Input_Iout_4mA_Value;              //25
            public ushort Input_Iout_4mA_DAC;                //26
            public ushort Input_Iout_4mA_ADC;                //27
            public ushort Input_Iout_20mA_Value;              //28
            public ushort Input_Iout_20mA_DAC;               //29
            public ushort Input_Iout_20mA_ADC;               //30

            public ushort Input_Conc_mg_Lo;                    //31
            public ushort Input_Conc_mg_Hi;                   //32

            public ushort Hold_calib_conc;                 // 33
            public ushort Hold_PID_time_mes;                // 34                                    
            public ushort Hold_PID_interval;                // 35


            public ushort Zavod_Data_0; //заводская калибровка ИК - Выводятся сервисные показания
            public ushort Zavod_Data_1; //заводская калибровка ИК - Выводятся сервисные показания

            /// <summary>
            /// The byte argument is ignored. Each array gets exactly the word count of its numbered
            /// range (8, 8, 13, 16, 16 and 32), and every scalar starts at zero. Changing a range
            /// means changing its allocation here to match.
            /// </summary>
            public structDgsConfig(byte num)
            {
                Config_ID = 0;
                Config_RS_AddressAndSpeed = 0;
                Config_HART_Address = 0;
                Config_State = 0;
                Config_Settings = 0;
                Config_ValueLow = 0;
                Config_ValueHigh = 0;
                Config_Limit1 = 0;
                Config_Limit2 = 0;
                Config_Histerezis = 0;
                Config_TimeLimit = 0;
                Config_TimeReset = 0;
                Config_Calib_Mode = 0;
                Config_Calib_Conc = 0;
                Config_Calib_MagnetConc = 0;
                Config_Iout_Init = 0;
                Config_Iout_Service = 0;
                Config_Iout_Measure = 0;
                Config_DeadZone = 0;
                Config_KoeffScale = 0;
                Config_KoeffScale_Sensor = 0;
                Config_About = new ushort[8];
                Config_SensorType = 0;
                Config_Ky_Rn = 0;
                Config_Bias = 0;
                Config_Source_IntZ = 0;
                Config_Mode_FET = 0;
                Config_GasName = new ushort[8];

                Config_Serial_Lo = 0;
                Config_Serial_Hi = 0;

                Config_CorrectZero = new ushort[13];
                Config_Point20mA = 0;
                Config_RangeMeasure = 0;
                Config_NowADC = 0;
                CorrectTable_TempZero = new ushort[16];
                CorrectTable_TempConc = new ushort[16];
                CorrectTable_Linear = new ushort[32];
                Config_Unit_Mode = 0;

                Input_DeviceID = 0;
                Input_Serial_Lo = 0;
                Input_Serial_Hi = 0;
                Input_Version_Software = 0;
                Input_Version_Build = 0;
                Input_I_out = 0;
                Input_State_Lo = 0;
                Input_State_Hi = 0;
                Input_Temp = 0;
                Input_Sensor_Temp = 0;
                Input_Sensor_Type = 0;
                Input_Sensor_Conc = 0;
                Input_Sensor_State = 0;
                Input_Sensor_Version_Software = 0;
                Input_Sensor_Version_Build = 0;
                Input_Sensor_LevelConnect = 0;
                Input_Sensor_Unit = 0;
                Input_U_24V = 0;
                Input_U_3V = 0;
                Input_U_5V = 0;
                Input_U_heat = 0;
                Input_I_out_A = 0;
                Input_U_out_V = 0;
                Input_DAC_Status = 0;
                Input_Iout_4mA_Value = 0;
                Input_Iout_4mA_DAC = 0;
                Input_Iout_4mA_ADC = 0;
                Input_Iout_20mA_Value = 0;
                Input_Iout_20mA_DAC = 0;
                Input_Iout_20mA_ADC = 0;

                Input_Conc_mg_Hi = 0;
                Input_Conc_mg_Lo = 0;

                Hold_PID_interval = 0;
                Hold_PID_time_mes = 0;
                Config_ADC_Lo = 0;
                Config_ADC_Hi = 0;

                Hold_calib_conc = 0;

                Zavod_Data_0 = 0;
                Zavod_Data_1 = 0;
            }
        };

        /// <summary>
        /// Groups the three register structs into one value for XML save and load. Assigning a
        /// passport copies the scalar fields, but the array fields inside still point at the same
        /// arrays.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct sPassport
        {
            public structDgsConfig DgsConfig;     // 8 структура 1 - блок регистров «Конфигурация»
            public structSensorUsage Sensor;      // 9 структура ДАТЧИК: ОСНОВНЫЕ параметры
            public structMipexUsage Mipex;        // 10 структура ДАТЧИК: ТОЛЬКО для ИК

            /// <summary>
            /// The byte argument is ignored. Each part is built with its own constructor, so all
            /// arrays exist and are sized.
            /// </summary>
            public sPassport(byte n)
            {
                DgsConfig = new structDgsConfig(1);
                Sensor = new structSensorUsage(1);
                Mipex = new structMipexUsage(1);
            }
        }

        /// <summary>
        /// Returns a passport whose DgsConfig is a copy of Program.hDgsConfig, while Sensor and
        /// Mipex stay freshly built zeros. Arrays in the copy are shared with Program.hDgsConfig,
        /// so later edits to those arrays show in both.
        /// </summary>
        public static sPassport GetPassport()
        {
            try
            {
                return new sPassport(1)
                {
                    DgsConfig = Program.hDgsConfig
                };
            }
            catch (Exception)
            {
                // Rethrows unchanged with the original stack trace, so the caller sees any
                // failure.
                throw;
            }
        }

        /// <summary>
        /// File.Create truncates an existing file or makes a new one. XmlSerializer then writes
        /// every public field of the three parts, including the nested arrays. Any exception
        /// reaches the caller.
        /// </summary>
        public static void SavePassport(sPassport passport, string filename)
        {
            try
            {
                using (Stream sout = File.Create(filename))
                {
                    var serializer = new XmlSerializer(typeof(sPassport));
                    serializer.Serialize(sout, passport);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads through an XmlReader with DTD processing prohibited and no resolver, so a document
        /// containing a DTD raises XmlException and no external resource is fetched. XML that
        /// doesn't fit sPassport makes Deserialize throw InvalidOperationException, which reaches
        /// the caller.
        /// </summary>
        public static sPassport LoadPassport(string filename)
        {
            try
            {
                using (Stream sin = File.OpenRead(filename))
                using (XmlReader reader = XmlReader.Create(sin, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    var serializer = new XmlSerializer(typeof(sPassport));
                    return (sPassport)serializer.Deserialize(reader);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Turns register words into text two bytes per word. Bytes listed in eSubscriptCode become
        /// characters from listSubscriptLetters, and every other byte passes through ASCII. Example
        /// with the isOptosense bit clear on a little-endian machine: word 0x0C4F copies as bytes
        /// 0x4F and 0x0C, giving "O" followed by the subscript two, so the result is "O₂".
        /// </summary>
        public static string shortArrToAscii_Subscript(ushort[] array)
        {
            // When getBit reports the isOptosense bit as 1, each word is passed through
            // BitOperations.SwapUInt16 in place before copying, which changes the caller's array
            // until the second loop runs.
            if (BitOperations.getBit(Program.DEVICE_DISABLE_FEATURES, (int)eDisablesFields.isOptosense) == 1)
            {
                for (int i = 0; i < array.Length; i++) array[i] = BitOperations.SwapUInt16(array[i]);
            }

            byte[] byteArray = new byte[array.Length * 2];

            // BlockCopy copies raw memory, so the byte order within each word follows the machine:
            // on little-endian the low byte comes first. The count is in bytes, two per word.
            Buffer.BlockCopy(array, 0, byteArray, 0, byteArray.Length);

            string str = string.Empty;

            for (int i = 0; i < byteArray.Length; i++)
            {
                // Each byte is handled on its own. A zero byte falls to default and adds a '\0'
                // character, so trailing padding stays in the returned string.
                switch (byteArray[i])
                {
                    case (byte)eSubscriptCode.SubscriptX:
                        str += listSubscriptLetters.ElementAt(0).ToString();
                        break;
                    case (byte)eSubscriptCode.SubscriptY:
                        str += listSubscriptLetters.ElementAt(1).ToString();
                        break;
                    case (byte)eSubscriptCode.Subscript0:
                        str += listSubscriptLetters.ElementAt(2).ToString();
                        break;
                    case (byte)eSubscriptCode.Subscript1:
                        str += listSubscriptLetters.ElementAt(3).ToString();
                        break;
                    case (byte)eSubscriptCode.Subscript2:
                        str += listSubscriptLetters.ElementAt(4).ToString();
                        break;
                    case (byte)eSubscriptCode.Subscript3:
                        str += listSubscriptLetters.ElementAt(5).ToString();
                        break;
                    case (byte)eSubscriptCode.Subscript4:
                        str += listSubscriptLetters.ElementAt(6).ToString();
                        break;
                    case (byte)eSubscriptCode.Subscript5:
                        str += listSubscriptLetters.ElementAt(7).ToString();
                        break;
                    case (byte)eSubscriptCode.Subscript6:
                        str += listSubscriptLetters.ElementAt(8).ToString();
                        break;
                    case (byte)eSubscriptCode.Subscript7:
                        str += listSubscriptLetters.ElementAt(9).ToString();
                        break;
                    case (byte)eSubscriptCode.Subscript8:
                        str += listSubscriptLetters.ElementAt(10).ToString();
                        break;
                    case (byte)eSubscriptCode.Subscript9:
                        str += listSubscriptLetters.ElementAt(11).ToString();
                        break;
                    default:
                        // ASCII decoding turns any byte above 0x7F into '?'.
                        str += Encoding.ASCII.GetString(new[] { byteArray[i] });
                        break;
                }
            }

            // Applies SwapUInt16 to the caller's array a second time under the same test as the
            // first loop.
            if (BitOperations.getBit(Program.DEVICE_DISABLE_FEATURES, (int)eDisablesFields.isOptosense) == 1)
            {
                for (int i = 0; i < array.Length; i++) array[i] = BitOperations.SwapUInt16(array[i]);
            }

            return str;
        }

        /// <summary>
        /// Does the same byte extraction as shortArrToAscii_Subscript but with no swapping and no
        /// subscript mapping. Control bytes and zeros pass through as characters, and bytes above
        /// 0x7F become '?'.
        /// </summary>
        public static string shortArrToAscii(ushort[] array)
        {
            byte[] byteArray = new byte[array.Length * 2];
            Buffer.BlockCopy(array, 0, byteArray, 0, byteArray.Length);

            return Encoding.ASCII.GetString(byteArray);
        }

        /// <summary>
        /// Returns true only when the stored settings pass basic checks and COM_NAME exactly
        /// matches, ordinal and case-sensitive, one of the names from SerialPort.GetPortNames. Zero
        /// speed or data bits, or parity or stop-bit text equal to the upper-case "NONE", returns
        /// false before the port list is read.
        /// </summary>
        public static bool checkComName()
        {
            uint Speed = Properties.Settings.Default.COM_SPEED;
            string Parity;
            Parity = Properties.Settings.Default.COM_PARITY;
            if (Parity == "NONE") return false;
            string stop;
            stop = Properties.Settings.Default.COM_STOPBIT;
            if (stop == "NONE") return false;
            byte DataBits = Properties.Settings.Default.COM_DATABIT;
            if (Speed == 0) return false;
            if (DataBits == 0) return false;
            string[] ports = SerialPort.GetPortNames();
            string name = Properties.Settings.Default.COM_NAME;
            // FindAll collects every match; any nonzero count means the named port is present now.
            if (Array.FindAll(ports, s => s.Equals(name)).Length != 0) return true;
            return false;
        }


        /// <summary>
        /// Sets Program.MODBUS_ADDRESS before persisting. If Save throws, the in-memory address has
        /// already changed while the method returns false.
        /// </summary>
        public static bool saveModbusId(byte ModbusID)
        {
            try
            {
                Program.MODBUS_ADDRESS = ModbusID;
                Properties.Settings.Default.COM_ADDRESS = ModbusID;
                Properties.Settings.Default.Save();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes speed, parity and stop bits to both the Program globals and the user settings,
        /// leaving name, data bits, timeout and address untouched. The globals change even if Save
        /// then fails and false is returned.
        /// </summary>
        public static bool saveConnectionPort(uint com_speed, string com_parity, string com_stop)
        {
            try
            {
                Program.speed = com_speed;
                Program.paritet2 = com_parity;
                Program.stop = com_stop;
                Properties.Settings.Default.COM_SPEED = com_speed;
                Properties.Settings.Default.COM_PARITY = com_parity;
                Properties.Settings.Default.COM_STOPBIT = com_stop;
                Properties.Settings.Default.Save();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads lic.key from the current working directory. The text must be exactly 33
        /// characters: 32 lowercase hex digits equal to ComputeMD5Checksum of a fixed string,
        /// followed by one decimal digit. A trailing newline makes it 34 characters and the check
        /// fails. Returns true only when ADMIN_COUNTER exceeds that digit, and then lowers the
        /// counter by the digit.
        /// </summary>
        public static bool checkKeyFile()
        {
            try
            {
                string keyFile = "lic.key";
                if (!File.Exists(keyFile))
                {
                    Program.printLog("Отсутствует файл лицензии", 0x00);
                    return false;
                }
                Program.printLog("Файл лицензии найден", 0x00);

                // The hash input is constant, so the expected 32-character prefix is the same on
                // every machine.
                string md5hash = ComputeMD5Checksum("LICENSE_SEED_PLACEHOLDER");

                string keyString = File.ReadAllText(keyFile);
                // Checking the length first keeps both Substring calls within the string.
                if (keyString.Length != 33)
                {
                    return false;
                }
                // The comparison is ordinal and case-sensitive, so uppercase hex in the file
                // doesn't match.
                if ((keyString.Substring(0, 32) == md5hash))
                {
                    Program.printLog("Хэш совпадает", 0x00);
                    // A non-digit last character makes uint.Parse throw FormatException. That
                    // happens outside the inner try, so the outer catch logs it and returns false.
                    uint NewCount = uint.Parse(keyString.Substring(32, 1));

                    try
                    {
                        // The test is strictly greater. With counter 5 and digit 3, the counter
                        // becomes 2 and the call returns true. With counter 3 and digit 3, nothing
                        // changes and it returns false. Digit 0 returns true whenever the counter
                        // is above zero and leaves it as it was.
                        if (Properties.Settings.Default.ADMIN_COUNTER > NewCount)
                        {
                            Properties.Settings.Default.ADMIN_COUNTER = Properties.Settings.Default.ADMIN_COUNTER - NewCount;
                            Properties.Settings.Default.Save();

                            if (NewCount == 0x0) Program.printLog("Программа работает в сервисном режиме", 0x01);
                            else Program.printLog("Программа работает в сервисном режиме. (Осталось " + Properties.Settings.Default.ADMIN_COUNTER.ToString() + ")", 0x01);
                            return true;
                        }
                        else
                        {
                            Program.printLog("Программа работает в обычном режиме. Сервисный режим недоступен", 0x01);
                            return false;
                        }
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Program.printLog("Ошибка: " + ex.Message, 0x02);
                return false;
            }
        }

        /// <summary>
        /// Hashes the ASCII bytes of the input, where non-ASCII characters become '?' before
        /// hashing. The 16-byte digest is formatted as 32 lowercase hex digits, two per byte via
        /// "x2".
        /// </summary>
        public static string ComputeMD5Checksum(string StringForMd5)
        {
            byte[] bytesForMd5 = Encoding.ASCII.GetBytes(StringForMd5);
            var md5 = new MD5CryptoServiceProvider();
            byte[] md5Bytes = md5.ComputeHash(bytesForMd5);
            string returnValue = "";
            foreach (byte b in md5Bytes)
            {
                returnValue += b.ToString("x2");
            }
            return returnValue;
        }

        /// <summary>
        /// Raises by one the ADMIN_COUNTER that checkKeyFile compares against and decreases, then
        /// saves. Exceptions from Save reach the caller.
        /// </summary>
        public static void AddServiceCounter()
        {
            Program.printLog("Добавлен 1 сервисный запуск", 0x01);
            Properties.Settings.Default.ADMIN_COUNTER++;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Copies every field into the user settings, and also copies address, speed, parity and
        /// stop bits into the Program globals, before one Save. If Save throws, settings and
        /// globals are already changed in memory but false is returned.
        /// </summary>
        public static bool saveComSettings(structComSettings hComSettings)
        {
            try
            {
                Properties.Settings.Default.COM_NAME = hComSettings.sName;
                Properties.Settings.Default.COM_SPEED = hComSettings.iSpeed;
                Properties.Settings.Default.COM_PARITY = hComSettings.sParity;
                Properties.Settings.Default.COM_STOPBIT = hComSettings.sSbits;
                Properties.Settings.Default.COM_DATABIT = hComSettings.iDatabits;
                Properties.Settings.Default.COM_TIMEOUT = hComSettings.iTimeout_msec;
                Properties.Settings.Default.COM_ADDRESS = hComSettings.iAddress;
                Program.MODBUS_ADDRESS = hComSettings.iAddress;

                Program.speed = hComSettings.iSpeed;
                Program.paritet2 = hComSettings.sParity;
                Program.stop = hComSettings.sSbits;
                Properties.Settings.Default.Save();
                return true;
            }
            catch (Exception)
            {

                return false;
            }
        }

        /// <summary>
        /// Starts from the constructor defaults, overwrites every field from the stored settings,
        /// and pushes address, speed, parity and stop bits into the Program globals. Errors are
        /// rethrown, so the defaults are never returned in place of a failed read.
        /// </summary>
        public static structComSettings loadComSettings()
        {
            structComSettings hComSettings = new structComSettings(1);
            try
            {
                hComSettings.sName = Properties.Settings.Default.COM_NAME;
                hComSettings.iSpeed = Properties.Settings.Default.COM_SPEED;
                hComSettings.sParity = Properties.Settings.Default.COM_PARITY;
                hComSettings.sSbits = Properties.Settings.Default.COM_STOPBIT;
                hComSettings.iDatabits = Properties.Settings.Default.COM_DATABIT;
                // In the default unchecked context, values above 65535 keep only their low 16
                // bits; for example, 70000 becomes 4464.
                hComSettings.iTimeout_msec = (ushort)Properties.Settings.Default.COM_TIMEOUT;
                hComSettings.iAddress = Properties.Settings.Default.COM_ADDRESS;
                Program.MODBUS_ADDRESS = hComSettings.iAddress;

                Program.speed = hComSettings.iSpeed;
                Program.paritet2 = hComSettings.sParity;
                Program.stop = hComSettings.sSbits;
            }
            catch (Exception)
            {
                throw;
            }
            return hComSettings;
        }

        /// <summary>
        /// Builds and configures a SerialPort inside a new Connection and stores it in
        /// Program.hConnection; the port isn't opened here. Program.hConnection is replaced only if
        /// construction succeeds, and any exception is logged and yields false.
        /// </summary>
        public static bool createConnection(structComSettings hComSettings)
        {
            // Stop-bit text other than "1", "1.5" or "2" falls to StopBits.None.
            StopBits stopBits = StopBits.None;
            switch (hComSettings.sSbits)
            {
                case "1":
                    stopBits = StopBits.One;
                    break;
                case "1.5":
                    stopBits = StopBits.OnePointFive;
                    break;
                case "2":
                    stopBits = StopBits.Two;
                    break;
                default:
                    stopBits = StopBits.None;
                    break;
            }

            try
            {
                // Enum.Parse is case-sensitive here, so sParity must exactly match a Parity name
                // such as "None" or "Even". Any other text throws inside this try and ends in the
                // catch below.
                Program.hConnection = new Connection()
                {
                    Port = new SerialPort()
                    {
                        PortName = hComSettings.sName,
                        BaudRate = (int)hComSettings.iSpeed,
                        DataBits = hComSettings.iDatabits,
                        Parity = (Parity)System.Enum.Parse(typeof(Parity), hComSettings.sParity),
                        StopBits = stopBits,
                        ReadTimeout = hComSettings.iTimeout_msec,
                        WriteTimeout = hComSettings.iTimeout_msec
                    }
                };
            }
            catch (Exception ex)
            {
                Program.printLog("Ошибка создания соединения: " + ex.Message, 0x02);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Several names share one number: DEF_CODE_MODE_UNLOCK and CODE_OPTION_SENSOR are both
        /// 0xFACD, CODE_MODE_DIRECT_MIPEX and CODE_DIRECT_PORT are both 0xBC53, and each
        /// CODE_LMP_SET_ name equals its ucvariant from 0x2000 to 0x2006. Converting such a number
        /// back to a name may give either member, so compare by value. All values fit in 16 bits.
        /// </summary>
        public enum SecureCode
        {
            CODE_RESET_MC = 0xF00F,         //нажата кнопка "Сброс"

            CODE_DEVELOPER = 0xFEEF,         //разрешено использование всех функций
            DEF_CODE_MODE_UNLOCK = 0xFACD,   // Разрешить режим настроек
            /// <summary>
            /// Being 0, this is also the value of default(SecureCode).
            /// </summary>
            DEF_CODE_MODE_LOCK = 0x0000,     // Вернуться в рабочий режим

            CODE_CALIB_GAS_CONC_AC = 0x64DE,    //Калибровка чувствительности, ввод концентрации

            CODE_MODE_INIT_MIPEX = 0x93BE, //Старт режима инициализации сенсора

            CODE_MODE_DIRECT_MIPEX = 0xBC53, //разрешена связь с сенсором
            CODE_LMP_SET_RLoad = 0x2000, //установлено значения сопротивления нагрузки
            CODE_LMP_SET_Gain = 0x2001, //выбран коэффициент преобразования тока в напряжение
            CODE_LMP_SET_Bias = 0x2002, //задано напряжение смещения
            CODE_LMP_SET_BiasSign = 0x2003, //установлен знак смещения
            CODE_LMP_SET_IntZ = 0x2004, //установлен коэффициент неинвертирования датчика кислорода
            CODE_LMP_SET_Source = 0x2005, //выбран источник опорного напряжения
            CODE_LMP_SET_FET = 0x2006,

            CODE_CALIB_GAS_ZERO = 0x185D, //Калибровка Нулевого сигнала
            CODE_CALIB_GAS_CONC = 0x64C4, //Выставить концентрацию в измерительной камере для калибровки чувствительности
            CODE_CALIB_Iout_4mA = 0x5530, //Калибровка выходного тока 4мА
            CODE_CALIB_Iout_20mA = 0x55C3, //Калибровка выходного тока 20мА
            CODE_CALIB_Iout_Test = 0x3535, //Режим Тест выходного тока
            CODE_CALIB_SAVE = 0x7294, //Сохранить калибровку
            CODE_OPTION_SENSOR = 0xFACD, //Получить доп. информацию от сенсора
            CODE_DIRECT_PORT = 0xBC53, //Получить разрешение на равой интерфейс

            CODE_CALIB_SAVE_UID_M = 0x1285,
            CODE_CALIB_SAVE_UID_S = 0xBF38,
            CODE_CALIB_SAVE_UID_A = 0x7A47,

            CODE_LMP_SET_ucRLoad = 0x2000, //установлено значения сопротивления нагрузки
            CODE_LMP_SET_ucGain = 0x2001, //выбран коэффициент преобразования тока в напряжение
            CODE_LMP_SET_ucBias = 0x2002, //задано напряжение смещения
            CODE_LMP_SET_ucBiasSign = 0x2003, //установлен знак смещения
            CODE_LMP_SET_ucIntZ = 0x2004, //установлен коэффициент неинвертирования датчика кислорода
            CODE_LMP_SET_ucSource = 0x2005, //выбран источник опорного напряжения
            CODE_LMP_SET_ucFET = 0x2006,
            /// <summary>
            /// 0x2007 has no CODE_LMP_SET_ twin, unlike the seven codes above it.
            /// </summary>
            CODE_LMP_SET_ucMode = 0x2007, //выбран режим

            CODE_MOTOHOURS_RESET = 0x0770,

            CODE_MANUAL_HEAT = 0x7EED,
            CODE_SET_SERIAL_NUMBER = 0xB0A0,

            CODE_CALIB_tTAB_Z_SAVE = 0x3DAF,
            CODE_CALIB_tTAB_Z_PUT = 0x5580,
            CODE_CALIB_tTAB_Z_CLR = 0x558F,

            CODE_CALIB_tTAB_C_SAVE = 0x3D59,
            CODE_CALIB_tTAB_C_PUT = 0x6580,
            CODE_CALIB_tTAB_C_CLR = 0x658F,

            CODE_LINEAR_ADD = 0x2508,
            CODE_LINEAR_CLEAR = 0xDEAD,
            CODE_LINEAR_SAVE = 0x7AB1,
            CODE_SAVE_EEPROM = 0xFE84
        }

        /// <summary>
        /// Implicit values 0 to 15 in declaration order; Нет = 0 is also the default value of the
        /// enum.
        /// </summary>
        public enum eModeCalib
        {
            Нет = 0,
            Подача_4мА,
            Подача_20мА,
            Калибровка_4мА,
            Калибровка_20мА,
            Подача_концентрации,
            Подача_нуля,
            Калибровка_концентрации,
            Калибровка_нуля,
            Тестирование_4мА,
            Тестирование_20мА,
            Тестирование_ХмА,
            Тестирование_Отмена,
            Подача_концентрации_FF,
            Калибровка_концентрации_FF,
            Ожидание
        }

    }
}
