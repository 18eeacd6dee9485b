/*
 * Downloads measurements and waves from the Vascular device through ConnectionHelper.Vascular and
 * converts them into database Data records, one per measured side. DownloadBPM replaces Datas with
 * records from CommandToDataList, which links the right and left records of each measurement
 * through a shared Group GUID. DownloadPVPWave fetches cycles 0 to 5, and WriteSinglePVPWave
 * attaches each wave to the records with the matching IndexOfCycle, so records must be downloaded
 * first. ABI waves are split between the arm record and the leg record of a cycle.
 */
using Connection;
using Connection.Class;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WBP_Office_Vascular;
using WBP_Office_Vascular.Class;
using WBP_Office_Vascular.Enum;
using WBP_Office_Vascular.SendMessage;
using static System.Math;

namespace BriveLix.Services.Download
{
    public class Vascular : IDownloadService
    {
        public Vascular(List<Models.DataBase.Data> datas) : base(datas)
        {
        }

        public static Vascular Build(List<Models.DataBase.Data> datas = null)
        {
            return new Vascular(datas ?? new List<Models.DataBase.Data>());
        }

        public override IDownloadService DownloadBPM(Models.DataBase.Patient patient, DateTimeOffset updateTime, Models.Enums.Posture posture)
        {
            // A failed send throws; on success Datas is replaced with the converted reply rather
            // than merged.
            var re = ConnectionHelper.Vascular.SendMessage(ToCommand.dataReadAll());
            if (re.Item1)
                Datas = CommandToDataList(re.Item2, patient, updateTime, posture);
            else
                throw new Exception("Vascular not callback any package");
            return this;
        }

        public override IDownloadService DownloadPVPWave(Enum resolution)
        {
            // Each of cycles 0 to 5 is requested separately, and a failed send is skipped
            // silently.
            for (int i = 0 ; i < 6 ; i++)
            {
                DownloadSinglePVPWave(i, resolution);
            }
            return this;
        }

        public override IDownloadService DownloadSinglePVPWave(int index, Enum resolution)
        {
            var re = ConnectionHelper.Vascular.SendMessage(ToCommand.dataRead(index, (Enum_DataFormat)resolution));
            if (re.Item1)
            {
                var wavedata = re.Item2.Data as WBP_Office_Vascular.Class.WaveData;
                this.WriteSinglePVPWave(index, wavedata);
            }

            return this;
        }

        public IDownloadService WriteSinglePVPWave(int index, WBP_Office_Vascular.Class.WaveData waveData)
        {
            Models.DataBase.Data data;
            // Only SingleCBP and ABI replies are handled; any other wave type leaves the records
            // unchanged.
            switch(waveData.WaveType)
            {
                case Enum_WaveType.SingleCBP:
                    {
                        // The first record for this cycle has its waves replaced, and with no
                        // match the reply is dropped.
                        data = Datas.Where(x => x.IndexOfCycle == index).FirstOrDefault();
                        if(data!=null)
                        {
                            data.PVPWave = new List<Models.DataBase.PVPWave>();
                            // A Format of 0 skips the raw CBP wave taken from the first channel,
                            // while CalCBP is added to every matched record.
                            if (waveData.Format != 0)
                            {
                                data.PVPWave.Add(
                                    new Models.DataBase.PVPWave(data.Part,
                                    Models.DataBase.WaveType.CBP,
                                    (Models.Enums.WaveResolution)waveData.Format,
                                    waveData.Data[0].Select(x => (double)x).ToArray()
                                    ));
                            }

                            data.PVPWave.Add(
                                    new Models.DataBase.PVPWave(data.Part,
                                    Models.DataBase.WaveType.CalCBP,
                                    Models.Enums.WaveResolution.CalCBP,
                                    waveData.CalCBP.Select(x => (double)x).ToArray()
                                    ));
                        }
                        break;
                    }
                case Enum_WaveType.ABI:
                    {
                        // One list is shared by the arm record and the leg record, so after both
                        // adds each record holds both ABI waves: channel 0 for the arm and channel
                        // 1 for the leg.
                        List<Models.DataBase.PVPWave> MOD = new List<Models.DataBase.PVPWave>();
                        // The arm record and the leg record of the same cycle are looked up
                        // separately by body part.
                        data = Datas.Where(x => x.IndexOfCycle == index && x.Part.IsArm()).FirstOrDefault();
                        MOD.Add(new Models.DataBase.PVPWave(
                            data.Part.ExceptLeg(),
                            Models.DataBase.WaveType.ABI,
                            (Models.Enums.WaveResolution)waveData.Format,
                            waveData.Data[0].Select(x => (double)x).ToArray()
                            ));
                        data.PVPWave = MOD;
                        data = Datas.Where(x => x.IndexOfCycle == index && x.Part.IsLeg()).FirstOrDefault();
                        MOD.Add(new Models.DataBase.PVPWave(
                            data.Part.ExceptArm(),
                            Models.DataBase.WaveType.ABI,
                            (Models.Enums.WaveResolution)waveData.Format,
                            waveData.Data[1].Select(x => (double)x).ToArray()
                            ));
                        data.PVPWave = MOD;
                        break;
                    }
            }
            return this;
        }

        public override List<Models.DataBase.Data> CommandToDataList(Connection.Class.Command command,
            Models.DataBase.Patient patient,
            DateTimeOffset updateTime,
            Models.Enums.Posture posture,
            int index = -1)
        {
            List<Models.DataBase.Data> datas = new List<Models.DataBase.Data>();
            // MDataToData reads guid when it runs, so guid must be set before each conversion for
            // the right and left records of one measurement to share a Group.
            string guid = null;
            switch (command.Data)
            {
                // For a single measurement, the right and left sides share one new GUID and use
                // the measurement's BPMSetting.
                case MData_Measurement mMeasurement:
                    var mData = mMeasurement.MData;
                    guid = Guid.NewGuid().ToString();
                    // Right is converted before left, and a missing side adds no record, so one
                    // measurement yields zero, one or two records.
                    if (mData.R != null)
                    {
                       var data = MDataToData(mData, mData.R, mMeasurement.BPMSetting);
                       datas.Add(data);
                    }
                    if (mData.L != null)
                    {
                        var data = MDataToData(mData, mData.L, mMeasurement.BPMSetting);
                        datas.Add(data);
                    }
                    break;
                case DRecord Records:
                    // For history records, each entry gets its own GUID, and all of them use the
                    // record set's HistoryBPMSetting.
                    Records.MDatas.ForEach(x =>
                    {
                        guid = Guid.NewGuid().ToString();
                        if (x.R != null)
                        {
                            var data = MDataToData(x, x.R, Records.HistoryBPMSetting);
                            datas.Add(data);
                        }
                        if (x.L != null)
                        {
                            var data = MDataToData(x, x.L, Records.HistoryBPMSetting);
                            datas.Add(data);
                        }
                    });
                    break;
            }
            return datas;
            // Builds one record for a side: HR, ABI, PWV, PTT, height and time come from the
            // measurement, and pressures and the error status come from the side.
            Models.DataBase.Data MDataToData(WBP_Office_Vascular.Class.MData MData, Data Data, HistoryBPMSetting bPMSetting)
            {
                // Option packs the enabled features as bits (AFIB 1, CBP 2, PWV 4, ABI 8), so
                // enabling AFIB and PWV gives 1 | 4 = 5. CODE joins the code lists stored under
                // the side's string form and then under "All", skipping absent keys; lists
                // ["1","2"] and ["3"] give "1,2,3". MAPbySWformula is DIA + (SYS − DIA)/3,
                // rounded, so 130/85 gives 85 + 15 = 100.
                var data = new Models.DataBase.Data
                {
                    SYS = Data.Systole,
                    DIA = Data.DiaStole,
                    PP = Data.Systole - Data.DiaStole,
                    MAP = Data.MAP,
                    MAPbySWformula = (int)Round(Data.DiaStole + (Data.Systole - Data.DiaStole) / 3d, 0, MidpointRounding.AwayFromZero),
                    HR = MData.Hr,
                    Part = (Models.Enums.BodyPart)Data.Status.Side,
                    ABI = MData.ABI,
                    CDIA = Data.CDIA,
                    CSYS = Data.CSBP,
                    CPP = Data.CPP,
                    PWV = MData.PWV,
                    Device = 0x43, /*'C'*/
                    Date = MData.Time.ToUnixTimeSeconds(),
                    UpdateTime = (int)updateTime.ToUnixTimeSeconds(),
                    Option = (Models.Enums.Option)((bPMSetting.Enable_AFIB ? 1 : 0) | (bPMSetting.Enable_CBP ? 2 : 0) | (bPMSetting.Enable_PWV ? 4 : 0) | (bPMSetting.Enable_ABI ? 8 : 0)),
                    CODE = string.Join(",", new string[] { Data.Status.Side.ToString(), "All" }.Where(MData.Code.ContainsKey).SelectMany(x => MData.Code[x])),
                    Height = MData.Height,
                    Patient = patient,
                    AFIB = MData.InfoStatus.AFIB ? 1 : 0,
                    IndexOfCycle = index == -1 ? MData.Index : index,
                    Group = guid,
                    PTT = MData.PTT,
                    Posture = posture,
                    DeviceFwVersion = App.Settings.AnalyzerVersionForTeam.DeviceFWVersion + "&" + App.Settings.AnalyzerVersionForTeam.DeviceFwProtocolVersion,
                    DeviceSN = App.Settings.AnalyzerVersionForTeam.DeviceSerialNumber,
                    DeviceID = App.Settings.AnalyzerVersionForTeam.DeviceID
                };
                // A side error gives condition 2 when its code contains "4" and 3 otherwise.
                // Without a side error, a CBP error gives 1, and no error gives 0.
                if (Data.Status.Error)
                {
                    if (Data.Code.Contains("4"))
                        data.Condition = 2;
                    else
                        data.Condition = 3;
                }
                else if (Data.CBP_Error)
                    data.Condition = 1;
                else
                    data.Condition = 0;
                return data;
            }
        }
    }
}
