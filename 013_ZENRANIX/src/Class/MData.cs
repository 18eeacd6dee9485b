/*
 * Holds one blood-pressure record read from the monitor and turns its raw fields into display
 * values. Condition decides how the other fields are read. The Systole, Hr and CBP getters return
 * 0 when Condition or the raw values mark them invalid, while the raw values stay in private
 * fields. Code reads those private fields directly, so it can still report the error number or
 * out-of-range pulse that the public getters hide. CBP_Error is the shared test behind
 * Mean_CBP_data, PVR_length, CSBP and, through CSBP, CDIA.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ZENRANIX.Enum;

namespace ZENRANIX.Class
{
    public class MData
    {
        /// <summary>
        /// BPM中量測資料的索引
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// 5: AM 資料(回Error5表示正確的AM啟動量測程序)
        /// 7: 按鍵量測
        /// 1: CBP
        /// 2: BPM Battery
        /// 3: Recovery Calibration
        /// 4: AM 程序時因稍早的Battery警告程序終止。
        /// 10: 量測值
        /// 11: 在量測值同時，CBP資料有誤  
        /// 12: 在量測誤差同時，Recovery Calibration中
        /// 13: 在量測誤差同時，AM 程序時因稍早的Battery警告程序終止。
        /// 14: 在量測誤差同時，按鍵強制關閉
        /// 6: Measurement error
        /// 20: 正常量測資料 
        /// 21: 在正常量測資料情況下, BP waveform error.  
        /// 22: 在正常量測資料情況下, Recovery calibration
        /// 23: 在正常量測資料情況下, BPM Battery is low. AM 程序時因稍早的Battery警告程序終止
        /// 24: 在正常量測資料情況下, Forced measurement to stop by the user.
        /// </summary>
        public int Condition { get; set; }

        /// <summary>
        /// Raw systolic value as set. Under the recovery-calibration and blood error conditions,
        /// Code shows it as an error number rather than a pressure.
        /// </summary>
        private int _Systole = 0;

        /// <summary>
        /// 收縮壓
        /// </summary>
        public int Systole { 
            get 
            {
                // A recovery-calibration record reads 0 here because Code turns its raw value into
                // "ER F", "ER A" or "ER n". Every other Condition returns the raw value unchanged.
                return (Condition == (int)Connection.Class.Message.ReCodeCondition.RecoverCalibration) ? 0 : _Systole;
            }
            set => _Systole = value; }

        /// <summary>
        /// 舒張壓
        /// </summary>
        public int DiaStole { get; set; }

        /// <summary>
        /// Raw pulse as set, kept even when out of range so that Code can flag it as "LO" or "HI".
        /// </summary>
        private int _Hr = 0;

        /// <summary>
        /// 脈搏
        /// </summary>
        public int Hr
        {
            get
            {
                // Only 0 and 30 to 239 pass through; anything else, negatives included, reads as
                // 0. For example, a raw 250 reads 0 here and Code adds "HI", and a raw 25 reads 0
                // and Code adds "LO".
                if(this._Hr == 0 || (this._Hr>=30 && this._Hr< 240))
                {
                    return this._Hr;
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                this._Hr=value;
            }
        }

        /// <summary>
        /// 量測時間
        /// </summary>
        public DateTimeOffset Time { get; set; }

        /// <summary>
        /// 標記量測類型
        /// </summary>
        public ABPM ABPM { get; set; }

        /// <summary>
        /// BPM狀態電池量不足
        /// </summary>
        public bool LowBattery { get; set; }

        /// <summary>
        /// 標記這次量測的結果有經過anti_Artifact處理
        /// </summary>
        public bool Anti_Artifact { get; set; }

        /// <summary>
        /// 標記這一次量測是手動觸發的
        /// </summary>
        public bool Start_of_a_manual_measurement { get; set; }

        /// <summary>
        /// 標記這次量測的脈搏是否有心房心律不整
        /// </summary>
        public bool Afib { get; set; }

        /// <summary>
        /// 平均動脈壓(公式算出)
        /// </summary>
        public int MAP { get; set; }

        /// <summary>
        /// Kept raw so CBP_Error and Code can compare it with 0xFFFF even though the public getter
        /// masks it.
        /// </summary>
        private int _mean_CBP_data = 0;

        /// <summary>
        /// Raw PVR length, read unmasked by CBP_Error and Code for the same 0xFFFF test.
        /// </summary>
        private int _PVR_length = 0;

        /// <summary>
        /// 如果有正常CBP資料，此處為AP平均壓力值
        /// 如果無正常CBP資料(condition = 1且_mean_CBP_data=0xFFFF且PVR_length = 0xFFFF)此處為0
        /// </summary>
        public int Mean_CBP_data
        {
            // Condition 1 or a CBP-error condition with both raw values 0xFFFF marks CBP data as
            // absent, and all CBP getters then return 0.
            get
            {
                return CBP_Error ? 0 : _mean_CBP_data; 
            }
            // The setter is internal, so code outside this assembly can read the value but not
            // assign it.
            internal set => _mean_CBP_data = value; 
        }

        /// <summary>
        /// 如果有正常CBP資料，此處為 PVR length(實際長度為10*PVR_lenth)
        /// 如果無正常CBP資料(condition = 1且_mean_CBP_data=0xFFFF且PVR_length = 0xFFFF)此處為0
        /// </summary>
        public int PVR_length
        {
            get
            {
                // The 0xFFFF marker is hidden only under the three CBP conditions; under any other
                // Condition a raw 0xFFFF passes through unchanged.
                return CBP_Error ? 0 : _PVR_length;
            }
            internal set => _PVR_length = value;
        }

        /// <summary>
        /// 有無CBP資料
        /// 此條件為真表示無CBP資料
        /// </summary>
        public bool CBP_Error
        {
            get
            {
                // True only when Condition is CBP, mease_Error_CBP or wave_Error_CBP and both raw
                // values are 0xFFFF. A single 0xFFFF field, or the pair under another Condition,
                // leaves it false.
                return (Condition == (int)Connection.Class.Message.ReCodeCondition.CBP || Condition == (int)Connection.Class.Message.ReCodeCondition.mease_Error_CBP || Condition == (int)Connection.Class.Message.ReCodeCondition.wave_Error_CBP) && _mean_CBP_data == 0xFFFF && _PVR_length == 0xFFFF;
            }
        }

        private int _CSBP = 0;

        /// <summary>
        /// 中央動態收縮期血壓
        /// </summary>
        public int CSBP 
        { 
            get 
            {
                // Under CBP_Error the raw _CSBP holds the number that Code shows as "ER n", so the
                // getter reads 0 instead.
                return CBP_Error ? 0 : _CSBP;
            }
            internal set => _CSBP = value; 
        }

        /// <summary>
        /// 中央動態舒張壓
        /// </summary>
        public int CDIA
        {
            get
            {
                // Derived, not stored: a CSBP of 120 with a CPP of 40 gives 80. CPP is not masked,
                // so when CBP_Error zeroes CSBP the result is the negative of CPP, such as -40.
                return ( CSBP - CPP );
            }
        }

        /// <summary>
        /// 實驗性CPP脈壓
        /// </summary>
        public int CPP { get; set; }

        /// <summary>
        /// 有沒有CBP資料
        /// 如果有CBP資料則此值會等於Condition為True且CBP_Error不等於True (condition = 1且_mean_CBP_data = 0xFFFF且PVR_length = 0xFFFF)
        /// </summary>
        public bool WithPVPWave { 
            get {
                // Only the plain CBP condition counts. Records with mease_Error_CBP or
                // wave_Error_CBP give false even when their CBP values are present.
                return Condition == (int)Connection.Class.Message.ReCodeCondition.CBP && CBP_Error == false;
             } }

        /// <summary>
        /// 描述這次量測的詳細代碼
        /// </summary>
        public List<string> Code
        {
            get
            {
                // Builds a new list on each read, in a fixed order: the battery and manual flags
                // first, then the Condition entries, then the pulse range flag. For example,
                // LowBattery set, Condition mease_Error_AMLow_Battery and a raw pulse of 250 give
                // "4", "6", "7", "HI".
                List<string> ret = new List<string>();
                if(LowBattery)
                {
                    ret.Add("4");
                }
                if (Start_of_a_manual_measurement)
                {
                    ret.Add("8");
                }
                // Conditions not listed here add nothing. The branches read the private fields, so
                // they see the error numbers that the public getters turn into 0.
                switch (Condition)
                {
                    case (int)Connection.Class.Message.ReCodeCondition.CBP:
                        // Only the CBP-absent case adds an entry, writing the raw _CSBP in
                        // decimal, so 3 gives "ER 3". A CBP record with present data adds nothing.
                        if (_mean_CBP_data == 0xFFFF && _PVR_length == 0xFFFF)
                        {
                            ret.Add("ER "+ _CSBP.ToString());
                        }
                        break;
                    case (int)Connection.Class.Message.ReCodeCondition.BPM_BattayLow:
                        ret.Add("5");
                        break;
                    case (int)Connection.Class.Message.ReCodeCondition.RecoverCalibration:
                        // The values 0x46 and 0x51 map to letter codes. Any other raw systole is
                        // written in decimal, so 12 gives "ER 12".
                        if(_Systole==0x46)
                        {
                            ret.Add("ER F");
                        }
                        else if(_Systole==0x51)
                        {
                            ret.Add("ER A");
                        }
                        else
                        {
                            ret.Add("ER " + _Systole.ToString());
                        }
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
                        ret.Add("6");
                        break;
                    case (int)Connection.Class.Message.ReCodeCondition.mease_Error_CBP:
                        // Both branches add "6"; the CBP-absent case also adds the raw _CSBP error
                        // number.
                        if (_mean_CBP_data == 0xFFFF && _PVR_length == 0xFFFF)
                        {
                            ret.Add("6");
                            ret.Add("ER " + _CSBP.ToString());
                        }
                        else
                        {
                            ret.Add("6");
                        }
                       
                        break;
                    case (int)Connection.Class.Message.ReCodeCondition.mease_Error_RecoverCalibration:
                        ret.Add("6");
                        ret.Add("5");
                        break;
                    case (int)Connection.Class.Message.ReCodeCondition.mease_Error_blood:
                        // Uses the same systole-to-code mapping as RecoverCalibration, preceded by
                        // "6". Unlike RecoverCalibration, the public Systole getter does not zero
                        // these records.
                        if (_Systole == 0x46)
                        {
                            ret.Add("6");
                            ret.Add("ER F");
                        }
                        else if (_Systole == 0x51)
                        {
                            ret.Add("6");
                            ret.Add("ER A");
                        }
                        else
                        {
                            ret.Add("6");
                            ret.Add("ER " + _Systole.ToString());
                        }
                        break;
                    case (int)Connection.Class.Message.ReCodeCondition.mease_Error_AMLow_Battery:
                        ret.Add("6");
                        ret.Add("7");
                        break;
                    case (int)Connection.Class.Message.ReCodeCondition.wave_Error:
                        ret.Add("6");
                        break;
                    case (int)Connection.Class.Message.ReCodeCondition.wave_Error_CBP:
                        // Mirrors mease_Error_CBP: it adds "6", plus "ER n" from _CSBP when both
                        // CBP values are 0xFFFF.
                        if (_mean_CBP_data == 0xFFFF && _PVR_length == 0xFFFF)
                        {
                            ret.Add("6");
                            ret.Add("ER " + _CSBP.ToString());
                        }
                        else
                        {
                            ret.Add("6");
                        }
                        break;
                    case (int)Connection.Class.Message.ReCodeCondition.wave_Error_RecoverCalibration:
                        ret.Add("6");
                        ret.Add("5");
                        break;
                    case (int)Connection.Class.Message.ReCodeCondition.wave_Error_Blood:
                        if (_Systole == 0x46)
                        {
                            ret.Add("6");
                            ret.Add("ER F");
                        }
                        else if (_Systole == 0x51)
                        {
                            ret.Add("6");
                            ret.Add("ER A");
                        }
                        else
                        {
                            ret.Add("6");
                            ret.Add("ER " + _Systole.ToString());
                        }
                        break;
                    case (int)Connection.Class.Message.ReCodeCondition.wave_Error_AMLow_Battery:
                        ret.Add("6");
                        ret.Add("7");
                        break;
                }
                // Uses the raw pulse that the Hr getter hides. Values 1 to 29 (and negatives) give
                // "LO", 240 and above give "HI", and 0 or 30 to 239 add nothing, so at most one of
                // the two flags is added.
                if (_Hr != 0 && _Hr < 30)
                {
                    ret.Add("LO");
                }
                if (_Hr >=240)
                {
                    ret.Add("HI");
                }
                return ret;
            }
        }

        /// <summary>
        /// Condition values the program gives readings it converts from other monitors (values
        /// chosen from the condition list above: 0 a plain reading, 2 battery, 3 a reading whose
        /// systole field carries an error code, shown as "ER n" by Code).
        /// </summary>
        public enum ConditionEnum
        {
            ERR_NONE = 0,
            ERR_L_BATT = 2,
            ERR_OTHER = 3,
        }

        /// <summary>
        /// Error codes carried in the systole field with ConditionEnum.ERR_OTHER; TOO_DIASTOLIC (an
        /// abnormal result) is chosen as 0x51, which Code shows as "ER A".
        /// </summary>
        public enum ConditionEnum2
        {
            TOO_DIASTOLIC = 0x51,
        }
    }
}
