using OfficeOpenXml.FormulaParsing.Utilities;
using System;
using System.Collections.Generic;
using BriveLix.Models.DataBase;
using BriveLix.Models.Enums;

namespace BriveLix.Services.Download
{
    /// <summary>
    /// Some of Command in Connection Project are implemented. 
    /// To handle conflict between different device, extension method is better.
    /// </summary>
    public abstract class IDownloadService
    {
        /// <summary>
        /// Datas starts as an empty list, never null.
        /// </summary>
        public IDownloadService()
        {
            Datas = new List<Data>();
        }
        public IDownloadService(List<Data> datas) 
        {
            Datas = datas;
        }
        /// <summary>
        /// For download multiple data, not the pvp raw or wave
        /// </summary>
        /// <param name="command"></param>
        /// <param name="patient"></param>
        /// <param name="updateTime"></param>
        /// <param name="index">Optional, -1 for last data</param>
        /// <returns></returns>
        public abstract List<Data> CommandToDataList(Connection.Class.Command command, Patient patient, DateTimeOffset updateTime, Posture posture,int index = -1);
        /// <summary>
        /// Description<br />
        /// AoE -> WaveData Read
        /// </summary>
        public abstract IDownloadService DownloadBPM(Patient patient, DateTimeOffset updateTime, Posture posture);
        /// <summary>
        /// Description<br />
        /// AoE -> PVP wave data read
        /// </summary>
        public abstract IDownloadService DownloadPVPWave(Enum resolution);
        /// <summary>
        /// Description<br />
        /// </summary>
        public abstract IDownloadService DownloadSinglePVPWave(int index, Enum resolution);
        /// <summary>
        /// DownloadBPM replaces this list wholesale. Each download method returns the service
        /// itself, so calls can be chained.
        /// </summary>
        public List<Data> Datas { get; set; }
    }
}
