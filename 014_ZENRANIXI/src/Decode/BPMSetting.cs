/*
 * Groups device options as whole numbers, plus three nested sets of named on/off flags. Nothing
 * here reads, checks or converts these values; they are plain get/set storage. Each flag name
 * pairs two choices with "_Or_", and the code does not say which bool value picks which choice.
 */
namespace ZENRANIX_I.Decode
{
    public class BPMSetting
    {
        /// <summary>
        /// First flag set, with eight bools.
        /// </summary>
        public class BPMSetting1 {
            public bool Linear_Or_Passive_Value { get; set; }
            public bool SP40_Or_Standard_Sensor { get; set; }
            public bool O12h_Or_24h { get; set; }
            public bool WithRTC_Or_WithoutRTC { get; set; }
            public bool BeepOn_Or_BeepOff { get; set; }
            public bool With_Or_Without_liminate1stdayreading { get; set; }
            public bool ESH_Or_JSH_Version { get; set; }
            public bool With_Or_Without_LabVIEW_RS232 { get; set; }
        }
        /// <summary>
        /// Second flag set, with twelve bools covering the AFIB, PAD, beep, unit and mode choices.
        /// </summary>
        public class BPMSetting2 {
            public bool ALL_AFIBOn_Or_AFIBOff { get; set; }
            public bool WithDiagnostic_Or_WithoutDiagnosticMode { get; set; }
            public bool UsualMode_AFIBOn_Or_AFIBOff { get; set; }
            public bool ALL_BeepOn_Or_BeepOff { get; set; }
            public bool WithMPAvalue_Or_WithoutMPAvalue { get; set; }
            public bool WithErrorF_Or_WithoutErrorF { get; set; }
            public bool ABPMMode_AFIBOn_Or_AFIBOff { get; set; }
            public bool OnlymmHg_Or_mmHgAndKpa { get; set; }
            public bool UsualMode_PADOn_Or_PADOff { get; set; }
            public bool ALL_PADOn_Or_PADOff { get; set; }
            public bool ABPMMode_PADOn_Or_PADOff { get; set; }
            public bool DebugMode_Or_NormalMode { get; set; }
        }
        /// <summary>
        /// Third flag set, with three bools.
        /// </summary>
        public class BPMSetting3 {
            public bool Bluetooth_function { get; set; }
            public bool BT_FW_1100 { get; set; }
            public bool continuous_measure_for_factory_test { get; set; }
        }
        public int MorAFrom { get; set; }
        public int MorATo { get; set; }
        public int EveAFrom { get; set; }
        public int EveATo { get; set; }
        public int DiagTimes { get; set; }
        public int WaitTime { get; set; }
        public int RESTTime { get; set; }
        public int WorkingDay { get; set; }
        public int MemorySet { get; set; }
        public int OffsetYear { get; set; }
        /// <summary>
        /// These initializers mean the three flag sets are never null on a new object, so a caller
        /// can set a flag without first creating its set.
        /// </summary>
        public BPMSetting1 Setting1 { get; set; } = new BPMSetting1();
        public BPMSetting2 Setting2 { get; set; } = new BPMSetting2();
        public BPMSetting3 Setting3 { get; set; } = new BPMSetting3();
    }
}
