/*
 * Holds the device's feature selections and converts them to and from two bytes. Func_Set1 packs
 * seven flags into bits 0 to 6, and Func_Set2 carries only Fun_SEL_RS232 in bit 0.
 */
using Connection;
using System.Collections;
using WBP_Office_Vascular.Enum;

namespace WBP_Office_Vascular.Class
{
    public class Setting_BPM_Function
    {
        public Setting_BPM_Function()
        {
        }

        /// <summary>
        /// Assigns through the byte setters, so the flags are unpacked during construction.
        /// </summary>
        public Setting_BPM_Function(byte Func_Set1, byte Func_Set2)
        {
            this.Func_Set1 = Func_Set1;
            this.Func_Set2 = Func_Set2;
        }

        internal byte Func_Set1
        {
            get
            {
                byte[] result = new byte[1];
                // Bit 7 is always written as 0; e.g. ABI and CBP alone give 1 + 4 = 5.
                BitArray bit = new BitArray(new bool[]
                { Fun_SEL_ABI, Fun_SEL_PWV, Fun_SEL_CBP, Fun_SEL_AFIB, Fun_SEL_Bluetooth,Fun_SEL_UnitKpa, Fun_SEL_AMPM==Enum_AMPM.o12, false, // 沒使用
                    });
                bit.CopyTo(result, 0);
                return result[0];
            }
            set
            {
                // Bit 7 of the incoming byte is ignored.
                var bit = new BitArray(new byte[] { value });
                Fun_SEL_ABI = bit[0];
                Fun_SEL_PWV = bit[1];
                Fun_SEL_CBP = bit[2];
                Fun_SEL_AFIB = bit[3];
                Fun_SEL_Bluetooth = bit[4];
                Fun_SEL_UnitKpa = bit[5];
                Fun_SEL_AMPM = (Enum_AMPM)(bit[6] ? 1 : 0);
            }
        }

        internal byte Func_Set2
        {
            get
            {
                byte[] result = new byte[1];
                // Only bit 0 can be set, so the byte is 0 or 1.
                BitArray bit = new BitArray(new bool[]
                { Fun_SEL_RS232});
                bit.CopyTo(result, 0);
                return result[0];
            }
            set
            {
                var bit = new BitArray(new byte[] { value });
                Fun_SEL_RS232 = bit[0];
            }
        }

        public bool Fun_SEL_ABI { get; set; }
        public bool Fun_SEL_PWV { get; set; }
        public bool Fun_SEL_CBP { get; set; }
        public bool Fun_SEL_AFIB { get; set; }
        public bool Fun_SEL_Bluetooth { get; set; }
        public bool Fun_SEL_UnitKpa { get; set; }
        public Enum_AMPM Fun_SEL_AMPM { get; set; }
        public bool Fun_SEL_RS232 { get; set; }

        public override bool Equals(object obj)
        {
            // Null or any other type returns false.
            if (!(obj is Setting_BPM_Function item))
            {
                return false;
            }
            // Only Func_Set1 is compared, so instances that differ only in Fun_SEL_RS232 are
            // equal.
            return item.Func_Set1.Equals(Func_Set1);
        }
    }
}
