/*
 * Turns blood-pressure records read from a home device into the application's Data rows.
 * DownloadBPM sends a read command through ConnectionHelper.Home_Series and hands the returned
 * Command to CommandToDataList. It stores the mapped list in the inherited Datas property and
 * returns the same instance, so calls can be chained. Wave downloads are not available for this
 * device and throw NotSupportedException.
 */
using Connection.Class;
using GalaSoft.MvvmLight.Messaging;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Linq;
using BriveLix.Models.DataBase;
using BriveLix.Models.Enums;

namespace BriveLix.Services.Download
{
    public class HomeSeries : IDownloadService
    {
        public HomeSeries() : base() { }
        public HomeSeries(List<Data> datas) : base(datas) { }
        /// <summary>
        /// A null list is replaced by an empty one, so Datas is never null after Build.
        /// </summary>
        public static HomeSeries Build(List<Data> datas = null)
        {
            return new HomeSeries(datas??(new List<Data>()));
        }

        /// <summary>
        /// 返回的是該設備的CasualData
        /// </summary>
        public override List<Data> CommandToDataList(Command command, Patient patient, DateTimeOffset updateTime, Posture posture,int index= -1)
        {
            List<Data> datas = new List<Data>();
            object raw = command.Data ;
            // Only a payload of type List<WBP_Home.Class.Data> is accepted; any other payload type
            // throws NotSupportedException.
            switch (raw)
            {
                case List<WBP_Home.Class.Data> r:
                    // PP is SYS minus DIA. A stored MAP of 0 is recomputed as DIA plus a third of
                    // the pulse pressure, rounded to a whole number: SYS 120 and DIA 80 give 80 +
                    // 40/3 = 93.33, stored as 93.
                    datas.AddRange(r.Select(x=>new Data
                    {
                        SYS = x.Systole,
                        DIA = x.Diastole,
                        HR = x.Pulse,
                        PP = x.Systole - x.Diastole,
                        MAP = (x.MAP==0)?(int)Math.Round(x.Diastole + (x.Systole - x.Diastole) / 3.0, 0, MidpointRounding.AwayFromZero):x.MAP,
                        Device = (int)ConnectionHelper.DeviceEnum.TalleTixHome,
                        // A record without a time (the device's summary row) gets MinValue, shown as "---".
                        Date = (x.MeasureDateTime.HasValue ? new DateTimeOffset(x.MeasureDateTime.Value) : DateTimeOffset.MinValue).ToUnixTimeSeconds(),
                        UpdateTime = (int)updateTime.ToUnixTimeSeconds(),
                        Patient = patient
                    }));
                    break;
                default: throw new NotSupportedException();
            }
            return datas;
        }

        public override IDownloadService DownloadBPM(Patient patient, DateTimeOffset updateTime, Posture posture)
        {
            // The read command is sent with retry: 3; Item1 of the reply reports success and Item2
            // carries the Command to convert.
            var result = (ConnectionHelper.Home_Series.SendMessage(WBP_Home.SendMessage.ToCommand.CasualData_Read(), retry: 3));
            if (result.Item1)
            {
                // Replaces any earlier Datas content rather than appending to it.
                Datas = CommandToDataList(result.Item2, patient, updateTime, posture);
            }
            else
                throw new InvalidOperationException();
           
            return this;
        }

        public override IDownloadService DownloadPVPWave(Enum resolution)
        {
            throw new NotSupportedException();
        }

        public override IDownloadService DownloadSinglePVPWave(int index, Enum resolution)
        {
            throw new NotSupportedException();
        }
    }
}
