/*
 * Lists a 12-character uppercase hex ID for each model, under the same member names as Model_Name.
 * That is the same shape as Identification.FileModel_ID, which is three X4 groups, and as the
 * ModelID that CreateTableFile2 splits into three 4-character parts. The fields are const, which
 * lets Model_Check_string(string) use them as case labels. Lookups compare exactly, so each ID
 * must stay uppercase and exactly twelve characters long.
 */
namespace Model_Identification
{
    public static class Model_Iden_String
    {
        #region multi
        public const string CP_EU4501WN = "60D1202D0400";
        /// <summary>
        /// Each J member has an ID distinct from its partner's, even though Model_Name gives both
        /// the same text.
        /// </summary>
        public const string CP_EU4501WNJ = "60D1222D0400";
        public const string HCP_N4501WU = "60D1202D0410";
        public const string CP_EU5001WN = "60D120320400";
        public const string HCP_N5000WU = "60D120320410";


        #endregion
        #region LD
        public const string LP_EU5002 = "611120320500";
        public const string LCP_E5000U = "611120320510";
        #endregion
        #region Laser
        public const string MP_WU5503 = "A09120321D02";
        public const string MP_WU5503J = "A09122321D02";
        public const string MMP_F5010UH = "A09120321D12";
        public const string MP_WU5603 = "A091203C1D02";
        public const string MP_WU5603J = "A091223C1D02";
        public const string MMP_F6010UH = "A091203C1D12";

        public const string MMP_F5310XH = "A09108351D12";
        #endregion
        #region KX
        public const string MP_WX5503 = "A09110321D02";
        public const string MP_WX5503J = "A09112321D02";
        public const string MMP_F5010WH = "A09110321D12";
        public const string MP_WX5603 = "A091103C1D02";
        public const string MP_WX5603J = "A091123C1D02";
        public const string MMP_F6010WH = "A091103C1D12";
        #endregion
        #region mini
        public const string MC_EU5001 = "60D120320402";
        public const string MMX_N5010U = "60D120320412";
        public const string MP_EU5002 = "611120320502";
        public const string MMP_E5010U = "611120320512";
        public const string MP_K5002 = "611124320502";
        public const string MP_V5002 = "611224320502";
        #endregion
    }
}
