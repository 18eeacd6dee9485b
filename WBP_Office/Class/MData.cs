using System;
using System.Collections.Generic;
using WBP_Office.Enum;

namespace WBP_Office.Class
{
    /// <summary>
    /// One stored measurement (the O3 record). Several getters hide raw values depending on
    /// Condition, and Code reads the raw fields directly.
    /// </summary>
    public class MData
    {
        /// <summary>
        /// BPM中量測資料的索引 (0-based, the index dataRead asks for)
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// 量測狀態; codes as in Connection.Class.Message.ReCodeCondition, 0 is a plain measurement
        /// </summary>
        public Condition Condition { get; set; }

        private int _Systole = 0;

        /// <summary>
        /// 收縮壓
        /// </summary>
        public int Systole
        {
            get
            {
                // With recovery calibration the systole field carries an error code, so this
                // getter reports 0; Code still reads the raw value.
                return ((int)Condition == (int)Connection.Class.Message.ReCodeCondition.RecoverCalibration) ? 0 : _Systole;
            }
            set => _Systole = value;
        }

        /// <summary>
        /// 舒張壓
        /// </summary>
        public int DiaStole { get; set; }

        private int _Hr = 0;

        /// <summary>
        /// 脈搏
        /// </summary>
        public int Hr
        {
            get
            {
                // Pulse values outside 30 to 239 read as 0, except 0 itself; Code reports them as
                // LO or HI from the raw field.
                if (this._Hr == 0 || (this._Hr >= 30 && this._Hr < 240))
                {
                    return this._Hr;
                }
                return 0;
            }
            set => this._Hr = value;
        }

        /// <summary>
        /// 量測時間
        /// </summary>
        public DateTimeOffset Time { get; set; }

        /// <summary>
        /// BPM狀態電池量不足
        /// </summary>
        public bool LowBattery { get; set; }

        /// <summary>
        /// 標記這一次量測是手動觸發的
        /// </summary>
        public bool Start_of_a_manual_measurement { get; set; }

        /// <summary>
        /// 標記這次量測的脈搏是否有心房心律不整
        /// </summary>
        public bool Afib { get; set; }

        /// <summary>
        /// 平均動脈壓
        /// </summary>
        public int MAP { get; set; }

        private int _mean_CBP_data = 0;

        private int _PVR_length = 0;

        internal int Mean_CBP_data { set => _mean_CBP_data = value; }

        internal int PVR_length { set => _PVR_length = value; }

        /// <summary>
        /// 此條件為真表示無CBP資料 (condition BPAndCBP with both CBP values 0xFFFF)
        /// </summary>
        public bool CBP_Error
        {
            get
            {
                return Condition == Condition.BPAndCBP && _mean_CBP_data == 0xFFFF && _PVR_length == 0xFFFF;
            }
        }

        private int _CSBP = 0;

        /// <summary>
        /// 中央收縮壓
        /// </summary>
        public int CSBP
        {
            get => CBP_Error ? 0 : _CSBP;
            internal set => _CSBP = value;
        }

        /// <summary>
        /// 中央脈壓
        /// </summary>
        public int CPP { get; set; }

        /// <summary>
        /// 有沒有CBP資料 (a pulse wave follows with dataRead)
        /// </summary>
        public bool WithPVPWave
        {
            get
            {
                return Condition == Condition.BPAndCBP && CBP_Error == false;
            }
        }

        /// <summary>
        /// 描述這次量測的詳細代碼
        /// </summary>
        public List<string> Code
        {
            // Order is battery flag, manual flag, then the condition codes, then the pulse range
            // flags.
            get
            {
                List<string> ret = new List<string>();
                if (LowBattery)
                {
                    ret.Add("4");
                }
                if (Start_of_a_manual_measurement)
                {
                    ret.Add("8");
                }
                switch ((int)Condition)
                {
                    case (int)Connection.Class.Message.ReCodeCondition.CBP:
                        if (CBP_Error)
                        {
                            ret.Add("ER " + _CSBP.ToString());
                        }
                        break;
                    case (int)Connection.Class.Message.ReCodeCondition.BPM_BattayLow:
                        ret.Add("5");
                        break;
                    case (int)Connection.Class.Message.ReCodeCondition.RecoverCalibration:
                        ret.Add(ErrorText());
                        break;
                    case (int)Connection.Class.Message.ReCodeCondition.AM_Low_Battery:
                        ret.Add("7");
                        break;
                    case (int)Connection.Class.Message.ReCodeCondition.Error_5:
                        ret.Add("1");
                        break;
                    case (int)Connection.Class.Message.ReCodeCondition.Error_7:
                        ret.Add("3");
                        break;
                    case (int)Connection.Class.Message.ReCodeCondition.Error_6:
                        ret.Add("2");
                        break;
                    case (int)Connection.Class.Message.ReCodeCondition.mease_Error:
                    case (int)Connection.Class.Message.ReCodeCondition.wave_Error:
                        ret.Add("6");
                        break;
                    case (int)Connection.Class.Message.ReCodeCondition.mease_Error_CBP:
                    case (int)Connection.Class.Message.ReCodeCondition.wave_Error_CBP:
                        ret.Add("6");
                        if (_mean_CBP_data == 0xFFFF && _PVR_length == 0xFFFF)
                        {
                            ret.Add("ER " + _CSBP.ToString());
                        }
                        break;
                    case (int)Connection.Class.Message.ReCodeCondition.mease_Error_RecoverCalibration:
                    case (int)Connection.Class.Message.ReCodeCondition.wave_Error_RecoverCalibration:
                        ret.Add("6");
                        ret.Add("5");
                        break;
                    case (int)Connection.Class.Message.ReCodeCondition.mease_Error_blood:
                    case (int)Connection.Class.Message.ReCodeCondition.wave_Error_Blood:
                        ret.Add("6");
                        ret.Add(ErrorText());
                        break;
                    case (int)Connection.Class.Message.ReCodeCondition.mease_Error_AMLow_Battery:
                    case (int)Connection.Class.Message.ReCodeCondition.wave_Error_AMLow_Battery:
                        ret.Add("6");
                        ret.Add("7");
                        break;
                }
                // These test the raw pulse, so an out-of-range value that Hr hides as 0 still
                // shows up here.
                if (_Hr != 0 && _Hr < 30)
                {
                    ret.Add("LO");
                }
                if (_Hr >= 240)
                {
                    ret.Add("HI");
                }
                return ret;
            }
        }

        /// <summary>
        /// Systole values 0x46 and 0x51 are shown as "ER F" and "ER A"; any other value as its
        /// decimal number.
        /// </summary>
        private string ErrorText()
        {
            if (_Systole == 0x46)
            {
                return "ER F";
            }
            if (_Systole == 0x51)
            {
                return "ER A";
            }
            return "ER " + _Systole.ToString();
        }
    }
}
