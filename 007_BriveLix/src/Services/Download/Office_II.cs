/*
 * Reads records and pulse waves from the Office device through ConnectionHelper.Office and
 * converts them into database Data records. DownloadBPM replaces Datas with the records that
 * CommandToDataList builds from a read-all reply. DownloadPVPWave then fetches waves for cycles 0
 * to 5, and WriteSinglePVPWave attaches each wave to the record with the matching IndexOfCycle.
 * Records must therefore be loaded first, or the waves are dropped. The download methods return
 * the instance so calls can be chained.
 */
using Connection;
using Connection.Class;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using WBP_Office;
using WBP_Office.Enum;
using WBP_Office.SendMessage;
using static System.Math;

namespace BriveLix.Services.Download
{
    public class Office_II : IDownloadService
    {
        public Office_II() : base()
        {
        }

        public Office_II(List<Models.DataBase.Data> datas) : base(datas)
        {
        }

        public static Office_II Build(List<Models.DataBase.Data> datas = null)
        {
            return new Office_II(datas ?? new List<Models.DataBase.Data>());
        }

        /// <summary>
        /// A failed send throws. On success Datas is replaced, not merged, and index stays -1, so
        /// each record keeps the device's own cycle index.
        /// </summary>
        public override IDownloadService DownloadBPM(Models.DataBase.Patient patient, DateTimeOffset updateTime, Models.Enums.Posture posture)
        {
            var re = ConnectionHelper.Office.SendMessage(ToCommand.dataReadAll());
            if (re.Item1)
                Datas = CommandToDataList(re.Item2, patient, updateTime, posture);
            else
                throw new Exception("Office_II not callback any package");
            return this;
        }

        public override IDownloadService DownloadPVPWave(Enum resolution)
        {
            // Cycles 0 to 5 are requested one at a time, and a failed send is skipped silently.
            for (int i = 0 ; i < 6 ; i++)
            {
                DownloadSinglePVPWave(i, resolution);
            }
            return this;
        }

        public override IDownloadService DownloadSinglePVPWave(int index, Enum resolution)
        {
            var re = ConnectionHelper.Office.SendMessage(ToCommand.dataRead(index, (DataFormat)resolution));
            if (re.Item1)
            {
                var wavedata = re.Item2.Data as WBP_Office.Class.Data;
                this.WriteSinglePVPWave(index, wavedata);
            }

            return this;
        }

        public IDownloadService WriteSinglePVPWave(int index, WBP_Office.Class.Data waveData)
        {
            // Only the first record with this cycle index gets the waves, which replace its
            // earlier ones; when no record matches, the reply is ignored.
            var data = Datas.Where(x => x.IndexOfCycle == index).FirstOrDefault();
            if (data != null)
            {
                data.PVPWave = new List<Models.DataBase.PVPWave>();
                // A Format of 0 yields no raw CBP wave, while the calculated CalCBP wave is added
                // in every case.
                if (waveData.Format != 0)
                {
                    data.PVPWave.Add(
                        new Models.DataBase.PVPWave(data.Part,
                        Models.DataBase.WaveType.CBP,
                        (Models.Enums.WaveResolution)waveData.Format,
                        waveData.CBPData.Select(x => (double)x).ToArray()
                        ));
                }

                data.PVPWave.Add(
                        new Models.DataBase.PVPWave(data.Part,
                        Models.DataBase.WaveType.CalCBP,
                        Models.Enums.WaveResolution.CalCBP,
                        waveData.CalCBP.Select(x => (double)x).ToArray()
                        ));
            }
            return this;
        }

        public override List<Models.DataBase.Data> CommandToDataList(Connection.Class.Command command,
            Models.DataBase.Patient patient,
            DateTimeOffset updateTime,
            Models.Enums.Posture posture,
            int index = -1)
        {
            List<Models.DataBase.Data> re = new List<Models.DataBase.Data>();
            // The payload type picks the path: a list gives one record per entry, a single
            // measurement gives one record, and any other payload gives an empty list.
            switch (command.Data)
            {
                case List<WBP_Office.Class.MData> MDatas:
                    re.AddRange(MDatas.Select(x => MDataToData(x)));
                    break;
                case WBP_Office.Class.MData_Measurement measurement:
                    re.Add(MDataToData(measurement));
                    break;
            }
            return re;
            Models.DataBase.Data MDataToData(WBP_Office.Class.MData x)
            {
                // Central diastolic is derived as CSBP minus CPP, so CSBP 118 and CPP 38 give CDIA
                // 80. Central values are set whatever the condition.
                Models.DataBase.Data data = new Models.DataBase.Data
                {
                    CODE = string.Join(",", x.Code),
                    CSYS = x.CSBP,
                    CDIA = x.CSBP - x.CPP,
                    CPP = x.CPP
                };
                // Brachial values are set only for condition 0 or BPAndCBP; any other condition
                // leaves them at their initial values.
                if (x.Condition == 0 || x.Condition == Condition.BPAndCBP)
                {
                    data.SYS = x.Systole;
                    data.DIA = x.DiaStole;
                    data.PP = x.Systole - x.DiaStole;
                    data.HR = x.Hr;
                    data.AFIB = x.Afib ? 1 : 0;
                    data.MAP += x.MAP;
                    // This is the one-third rule, DIA + (SYS − DIA)/3, rounded. SYS 121 and DIA 80
                    // give 80 + 13.67 = 93.67, which is stored as 94.
                    data.MAPbySWformula = (int)Round(x.DiaStole + ((x.Systole - x.DiaStole) / 3d), 0, MidpointRounding.AwayFromZero);
                }

                data.Device = 0x42;/*'B'*/
                data.UpdateTime = (int)updateTime.ToUnixTimeSeconds();
                data.Condition = (int)x.Condition;
                data.Patient = patient;
                data.Date = x.Time.ToUnixTimeSeconds();
                data.Option = ConnectionHelper.GetOptions();
                data.IndexOfCycle = index == -1 ? x.Index : index;
                data.Posture = posture;
                // Firmware and protocol versions are stored together as one string joined by '&'.
                data.DeviceFwVersion = App.Settings.AnalyzerVersionForTeam.DeviceFWVersion + "&" + App.Settings.AnalyzerVersionForTeam.DeviceFwProtocolVersion;
                data.DeviceSN = App.Settings.AnalyzerVersionForTeam.DeviceSerialNumber;
                data.DeviceID = App.Settings.AnalyzerVersionForTeam.DeviceID;
                return data;
            }
        }
    }
}
