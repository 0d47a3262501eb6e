/*
 * Assigns each model an int-backed enum value under the same member name used by Model_Name and
 * Model_Iden_String. Model_Check_string(int) casts these members to int to pick a display name.
 * Every value fits in 16 bits.
 */
namespace Model_Identification
{
    public enum Model_Iden : int
    {
        #region multi
        CP_EU4501WN = 0x84FE,
        CP_EU4501WNJ = 0x86FE,
        HCP_N4501WU = 0x850E,
        CP_EU5001WN = 0x8503,
        HCP_N5000WU = 0x8513,
        #endregion
        #region LD
        LP_EU5002 = 0x8643,
        LCP_E5000U = 0x8653,
        #endregion
        #region Laser
        MP_WU5503 = 0xDDC5,
        MP_WU5503J = 0xDFC5,
        MMP_F5010UH = 0xDDD5,
        MP_WU5603 = 0xDDCF,
        MP_WU5603J = 0xDFCF,
        MMP_F6010UH = 0xDDDF,
        MMP_F5310XH = 0xC5D8,
        #endregion
        #region KX
        MP_WX5503 = 0xCDC5,
        MP_WX5503J = 0xCFC5,
        MMP_F5010WH = 0xCDD5,
        MP_WX5603 = 0xCDCF,
        MP_WX5603J = 0xCFCF,
        MMP_F6010WH = 0xCDDF,
        #endregion
        #region mini
        MC_EU5001 = 0x8505,
        MMX_N5010U = 0x8515,
        MP_EU5002 = 0x8645,
        MMP_E5010U = 0x8655,
        MP_K5002 = 0x8A45,
        MP_V5002 = 0x8A46,
        #endregion
    }
}
