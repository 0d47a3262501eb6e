/*
 * Maps model identifiers to display names in three ways: a membership test on a name, a switch on
 * the integer values of Model_Iden, and a switch on the 12-character hex strings of
 * Model_Iden_String. Model_Enum.Model_Name_Unknown is returned when nothing matches. Model_Name
 * supplies the display text, and Model_Enum holds shared status and message strings. The lookups
 * are static and read only constants and fixed properties, so each result depends on the argument
 * alone. Several J members of Model_Name return the same text as their non-J partners, so those
 * IDs map to one name.
 */
using System;

namespace Model_Identification
{
    //Model identification
    public class Model_Check
    {
        public static void Model_Check_void()
        {

        }
        #region bool
        /// <summary>
        /// Compares the text against each display name with an exact, case-sensitive match, and a
        /// null argument throws NullReferenceException. The J entries repeat their partners' text,
        /// so the same string is tested twice for each of them.
        /// </summary>
        public static bool Model_Check_bool(string data)
        {
            bool Result = false;
            //Model
            if (data.Equals(Model_Name.CP_EU4501WN)
                || data.Equals(Model_Name.CP_EU4501WNJ)
                || data.Equals(Model_Name.HCP_N4501WU)
                || data.Equals(Model_Name.CP_EU5001WN)
                || data.Equals(Model_Name.HCP_N5000WU)

                || data.Equals(Model_Name.LP_EU5002)
                || data.Equals(Model_Name.LCP_E5000U)

                || data.Equals(Model_Name.MP_WU5503)
                || data.Equals(Model_Name.MP_WU5503J)
                || data.Equals(Model_Name.MMP_F5010UH)
                || data.Equals(Model_Name.MP_WU5603)
                || data.Equals(Model_Name.MP_WU5603J)
                || data.Equals(Model_Name.MMP_F6010UH)

                || data.Equals(Model_Name.MMP_F5310XH)

                || data.Equals(Model_Name.MP_WX5503)
                || data.Equals(Model_Name.MP_WX5503J)
                || data.Equals(Model_Name.MMP_F5010WH)
                || data.Equals(Model_Name.MP_WX5603)
                || data.Equals(Model_Name.MP_WX5603J)
                || data.Equals(Model_Name.MMP_F6010WH)

                || data.Equals(Model_Name.MC_EU5001)
                || data.Equals(Model_Name.MMX_N5010U)
                || data.Equals(Model_Name.MP_EU5002)
                || data.Equals(Model_Name.MMP_E5010U)
                || data.Equals(Model_Name.MP_K5002)
                || data.Equals(Model_Name.MP_V5002)
                )
            {
                return Result = true;
            }
            return false;
        }
        #endregion
        #region string
        /// <summary>
        /// Each case casts an enum member to int so it can match the int argument: 0x8643 matches
        /// (int)Model_Iden.LP_EU5002 and returns "LP-EU5002". Any value not listed, including
        /// negatives, falls to default.
        /// </summary>
        public static string Model_Check_string(int data)
        {
            string Result = "";
            switch (data)
            {
                #region multi
                case (int)Model_Iden.CP_EU4501WN:
                    Result = Model_Name.CP_EU4501WN;
                    break;
                // This member has its own code but returns the same text as CP_EU4501WN.
                case (int)Model_Iden.CP_EU4501WNJ:
                    Result = Model_Name.CP_EU4501WNJ;
                    break;
                case (int)Model_Iden.HCP_N4501WU:
                    Result = Model_Name.HCP_N4501WU;
                    break;
                case (int)Model_Iden.CP_EU5001WN:
                    Result = Model_Name.CP_EU5001WN;
                    break;
                case (int)Model_Iden.HCP_N5000WU:
                    Result = Model_Name.HCP_N5000WU;
                    break;
                #endregion
                #region LD
                case (int)Model_Iden.LP_EU5002:
                    Result = Model_Name.LP_EU5002;
                    break;
                case (int)Model_Iden.LCP_E5000U:
                    Result = Model_Name.LCP_E5000U;
                    break;
                #endregion
                #region Laser
                case (int)Model_Iden.MP_WU5503:
                    Result = Model_Name.MP_WU5503;
                    break;
                // Like the multi group, the J laser members return the same text as MP_WU5503 and
                // MP_WU5603.
                case (int)Model_Iden.MP_WU5503J:
                    Result = Model_Name.MP_WU5503J;
                    break;
                case (int)Model_Iden.MMP_F5010UH:
                    Result = Model_Name.MMP_F5010UH;
                    break;
                case (int)Model_Iden.MP_WU5603:
                    Result = Model_Name.MP_WU5603;
                    break;
                case (int)Model_Iden.MP_WU5603J:
                    Result = Model_Name.MP_WU5603J;
                    break;
                case (int)Model_Iden.MMP_F6010UH:
                    Result = Model_Name.MMP_F6010UH;
                    break;

                case (int)Model_Iden.MMP_F5310XH:
                    Result = Model_Name.MMP_F5310XH;
                    break;
                #endregion
                #region KX
                case (int)Model_Iden.MP_WX5503:
                    Result = Model_Name.MP_WX5503;
                    break;
                // The J members here also return the same text as MP_WX5503 and MP_WX5603.
                case (int)Model_Iden.MP_WX5503J:
                    Result = Model_Name.MP_WX5503J;
                    break;
                case (int)Model_Iden.MMP_F5010WH:
                    Result = Model_Name.MMP_F5010WH;
                    break;
                case (int)Model_Iden.MP_WX5603:
                    Result = Model_Name.MP_WX5603;
                    break;
                case (int)Model_Iden.MP_WX5603J:
                    Result = Model_Name.MP_WX5603J;
                    break;
                case (int)Model_Iden.MMP_F6010WH:
                    Result = Model_Name.MMP_F6010WH;
                    break;
                #endregion
                #region mini
                // The mini group has no J members, so each code here yields a distinct name.
                case (int)Model_Iden.MC_EU5001:
                    Result = Model_Name.MC_EU5001;
                    break;
                case (int)Model_Iden.MMX_N5010U:
                    Result = Model_Name.MMX_N5010U;
                    break;
                case (int)Model_Iden.MP_EU5002:
                    Result = Model_Name.MP_EU5002;
                    break;
                case (int)Model_Iden.MMP_E5010U:
                    Result = Model_Name.MMP_E5010U;
                    break;
                case (int)Model_Iden.MP_K5002:
                    Result = Model_Name.MP_K5002;
                    break;
                case (int)Model_Iden.MP_V5002:
                    Result = Model_Name.MP_V5002;
                    break;
                #endregion
                default:
                    Result = Model_Enum.Model_Name_Unknown;
                    break;
            }
            return Result;
        }
        //検索する、見つかったら、一致しなかったら書いて
        //model check string
        public static string Model_Check_string(string data)
        {
            // Matching on the 12-character ID is exact and case-sensitive, so lowercase hex falls
            // to default, while a FileModel_ID built with X4 is uppercase and can match directly.
            // A null argument does not throw: it matches no case and returns Model_Name_Unknown.
            string Result = "";
            switch (data)
            {
                #region multi
                // Case labels must be constants, which the const fields of Model_Iden_String
                // provide.
                case Model_Iden_String.CP_EU4501WN:
                    Result = Model_Name.CP_EU4501WN;
                    break;
                case Model_Iden_String.CP_EU4501WNJ:
                    Result = Model_Name.CP_EU4501WNJ;
                    break;
                case Model_Iden_String.HCP_N4501WU:
                    Result = Model_Name.HCP_N4501WU;
                    break;
                case Model_Iden_String.CP_EU5001WN:
                    Result = Model_Name.CP_EU5001WN;
                    break;
                case Model_Iden_String.HCP_N5000WU:
                    Result = Model_Name.HCP_N5000WU;
                    break;
                #endregion
                #region LD
                case Model_Iden_String.LP_EU5002:
                    Result = Model_Name.LP_EU5002;
                    break;
                case Model_Iden_String.LCP_E5000U:
                    Result = Model_Name.LCP_E5000U;
                    break;
                #endregion
                #region Laser
                case Model_Iden_String.MP_WU5503:
                    Result = Model_Name.MP_WU5503;
                    break;
                case Model_Iden_String.MP_WU5503J:
                    Result = Model_Name.MP_WU5503J;
                    break;
                case Model_Iden_String.MMP_F5010UH:
                    Result = Model_Name.MMP_F5010UH;
                    break;
                case Model_Iden_String.MP_WU5603:
                    Result = Model_Name.MP_WU5603;
                    break;
                case Model_Iden_String.MP_WU5603J:
                    Result = Model_Name.MP_WU5603J;
                    break;
                case Model_Iden_String.MMP_F6010UH:
                    Result = Model_Name.MMP_F6010UH;
                    break;
                case Model_Iden_String.MMP_F5310XH:
                    Result = Model_Name.MMP_F5310XH;
                    break;
                #endregion
                #region KX
                case Model_Iden_String.MP_WX5503:
                    Result = Model_Name.MP_WX5503;
                    break;
                case Model_Iden_String.MP_WX5503J:
                    Result = Model_Name.MP_WX5503J;
                    break;
                case Model_Iden_String.MMP_F5010WH:
                    Result = Model_Name.MMP_F5010WH;
                    break;
                case Model_Iden_String.MP_WX5603:
                    Result = Model_Name.MP_WX5603;
                    break;
                case Model_Iden_String.MP_WX5603J:
                    Result = Model_Name.MP_WX5603J;
                    break;
                case Model_Iden_String.MMP_F6010WH:
                    Result = Model_Name.MMP_F6010WH;
                    break;
                #endregion
                #region mini
                case Model_Iden_String.MC_EU5001:
                    Result = Model_Name.MC_EU5001;
                    break;
                case Model_Iden_String.MMX_N5010U:
                    Result = Model_Name.MMX_N5010U;
                    break;
                case Model_Iden_String.MP_EU5002:
                    Result = Model_Name.MP_EU5002;
                    break;
                case Model_Iden_String.MMP_E5010U:
                    Result = Model_Name.MMP_E5010U;
                    break;
                case Model_Iden_String.MP_K5002:
                    Result = Model_Name.MP_K5002;
                    break;
                case Model_Iden_String.MP_V5002:
                    Result = Model_Name.MP_V5002;
                    break;
                #endregion
                // Example: "60D1202D0400" returns "CP-EU4501WN", but "60d1202d0400" lands here and
                // returns Unknown.
                default:
                    Result = Model_Enum.Model_Name_Unknown;
                    break;
            }
            return Result;
        }
        #endregion
    }
    /// <summary>
    /// Despite its name this is a class of static strings, not an enum; the constructor does
    /// nothing and instances hold no data.
    /// </summary>
    public class Model_Enum
    {
        public Model_Enum()
        {

        }
        /// <summary>
        /// This field is static and not readonly, so any code can reassign it, and every lookup
        /// that falls through would then return the new text.
        /// </summary>
        public static string Model_Name_Unknown = "Unknown";
        public static string Unknown_model_Message = "Unknown models can not be processed.";

        /// <summary>
        /// The status and message texts use the same mutable static form.
        /// </summary>
        public static string Status_Reading = "Reading...";
        public static string Status_Read_Completed = "Read:Completed";
        public static string Status_Read_Error = "Read:Error";
        public static string Status_Write_Completed = "Write:Completed";
        public static string Status_Write_Error = "Write:Error";
        public static string Lock_Status_Write_Error = "Prohibited";
    }
    /// <summary>
    /// Each property returns a fixed literal and keeps no state; because they are properties and
    /// not constants, they cannot serve as case labels.
    /// </summary>
    public static class Model_Name
    {
        #region multi
        public static string CP_EU4501WN { get { return "CP-EU4501WN"; } }
        /// <summary>
        /// Returns the same text as CP_EU4501WN, so a name check cannot tell the two models apart.
        /// </summary>
        public static string CP_EU4501WNJ { get { return "CP-EU4501WN"; } }
        public static string HCP_N4501WU { get { return "HCP-N4501WU"; } }
        public static string CP_EU5001WN { get { return "CP-EU5001WN"; } }
        public static string HCP_N5000WU { get { return "HCP-N5000WU"; } }


        #endregion
        #region LD
        public static string LP_EU5002 { get { return "LP-EU5002"; } }
        public static string LCP_E5000U { get { return "LCP-E5000U"; } }
        #endregion
        #region Laser
        public static string MP_WU5503 { get { return "MP-WU5503"; } }
        /// <summary>
        /// Shares its text with MP_WU5503, and MP_WU5603J below shares its text with MP_WU5603.
        /// </summary>
        public static string MP_WU5503J { get { return "MP-WU5503"; } }
        public static string MMP_F5010UH { get { return "MMP-F5010UH"; } }
        public static string MP_WU5603 { get { return "MP-WU5603"; } }
        public static string MP_WU5603J { get { return "MP-WU5603"; } }
        public static string MMP_F6010UH { get { return "MMP-F6010UH"; } }

        public static string MMP_F5310XH { get { return "MMP-F5310XH"; } }
        #endregion
        #region KX
        public static string MP_WX5503 { get { return "MP-WX5503"; } }
        /// <summary>
        /// Shares its text with MP_WX5503, and MP_WX5603J below shares its text with MP_WX5603.
        /// </summary>
        public static string MP_WX5503J { get { return "MP-WX5503"; } }
        public static string MMP_F5010WH { get { return "MMP-F5010WH"; } }
        public static string MP_WX5603 { get { return "MP-WX5603"; } }
        public static string MP_WX5603J { get { return "MP-WX5603"; } }
        public static string MMP_F6010WH { get { return "MMP-F6010WH"; } }
        #endregion
        #region mini
        /// <summary>
        /// Each name in this group is distinct.
        /// </summary>
        public static string MC_EU5001 { get { return "MC-EU5001"; } }
        public static string MMX_N5010U { get { return "MMX-N5010U"; } }
        public static string MP_EU5002 { get { return "MP-EU5002"; } }
        public static string MMP_E5010U { get { return "MMP-E5010U"; } }
        public static string MP_K5002 { get { return "MP-K5002"; } }
        public static string MP_V5002 { get { return "MP-V5002"; } }
        #endregion
    }

}
