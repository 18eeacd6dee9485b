/*
 * Defines integer codes for ZENRANIX_I variants, each variant on its own bit, with zero meaning
 * none.
 */
using System;


namespace ZENRANIX_I.Enum
{
	public enum ZENRANIX_I_Ver : int
	{
		none = 0x00000000,
		/// <summary>
		/// Unknow is an alias for none, so both compare equal at zero.
		/// </summary>
		Unknow = none,
		WH021 = 0x00000001,
		WH022 = 0x00000002,
		WH023 = 0x00000004,
		WH025 = 0x00000008,
		WH033 = 0x00000010,
		WH034 = 0x00000020,
		WH035 = 0x00000040,

		/// <summary>
		/// These bits continue after 0x40, and WH02D takes the highest bit, 0x2000.
		/// </summary>
		WH02A = 0x00000080,
		WH02B = 0x00000100,
		WH02C = 0x00000200,
		WH03A = 0x00000400,
		WH03B = 0x00000800,
		WH03C = 0x00001000,
		WH02D = 0x00002000,



	}
}
