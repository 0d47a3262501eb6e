/*
 * Maps a numeric model code to a model name and checks whether a name is one of the known names.
 * Identification passes the sum of its three decoded identifier values to Model_Check_string and
 * compares the returned name with the name stored in the package. Model_Check_bool tests a name
 * against the same seven names.
 */
#region Using directives
using System;
using System.Windows.Forms;
#endregion

namespace Projector_Data_Cloning_Application.Model_Identification
{
    class Model_Check
    {
        public static void Model_Check_void()
        {

        }

        public static bool Model_Check_bool(string data)
        {
            bool ret = true;

            // True only when data equals one of the seven Model_Name strings; data must not be
            // null, since Equals is called on it.
            if (data.Equals(Model_Name.CP_EU4501WN)   == true ||
                data.Equals(Model_Name.CP_EU4501WNJ)  == true ||
                data.Equals(Model_Name.HCP_N4501WU)   == true ||
                data.Equals(Model_Name.CP_EU5001WN)   == true ||
                data.Equals(Model_Name.HCP_N5000WU)   == true ||
                data.Equals(Model_Name.LP_EU5002)     == true ||
                data.Equals(Model_Name.LCP_E5000U)    == true) 
            {
                return ret;
            }

            return false;
        }

        public static string Model_Check_string(int data) {
            string ret = "";

            // Each case matches one Model_Iden value, and any other code yields an empty string.
            switch (data) {
                case (int)Model_Iden.CP_EU4501WN:
                    ret = Model_Name.CP_EU4501WN;
                break;
                case (int)Model_Iden.CP_EU4501WNJ:
                    ret = Model_Name.CP_EU4501WNJ;
                break;
                case (int)Model_Iden.HCP_N4501WU:
                    ret = Model_Name.HCP_N4501WU;
                break;
                case (int)Model_Iden.CP_EU5001WN:
                    ret = Model_Name.CP_EU5001WN;
                break;
                case (int)Model_Iden.HCP_N5000WU:
                    ret = Model_Name.HCP_N5000WU;
                break;
                case (int)Model_Iden.LP_EU5002:
                    ret = Model_Name.LP_EU5002;
                break;
                case (int)Model_Iden.LCP_E5000U:
                    ret = Model_Name.LCP_E5000U;
                break;
                default:
                    ret = "";
                break;
            }

            return ret;
        }
    }

    /// <summary>
    /// These values are compared with a sum of three identifier values, so, for example, 34046
    /// selects CP-EU4501WN.
    /// </summary>
    public enum Model_Iden
    {
        CP_EU4501WN = 34046,
        CP_EU4501WNJ = 34558,
        HCP_N4501WU = 34062,
        CP_EU5001WN = 34051,
        HCP_N5000WU = 34067,
        LP_EU5002 = 34371,
        LCP_E5000U = 34387
    }

    public static class Model_Name
    {
        public static string CP_EU4501WN   { get { return "CP-EU4501WN";   } }
        /// <summary>
        /// This entry returns the same text as CP_EU4501WN, so codes 34558 and 34046 both give
        /// "CP-EU4501WN".
        /// </summary>
        public static string CP_EU4501WNJ  { get { return "CP-EU4501WN";   } }
        public static string HCP_N4501WU   { get { return "HCP-N4501WU";   } }
        public static string CP_EU5001WN   { get { return "CP-EU5001WN";   } }
        public static string HCP_N5000WU   { get { return "HCP-N5000WU";   } }
        public static string LP_EU5002     { get { return "LP-EU5002";     } }
        public static string LCP_E5000U    { get { return "LCP-E5000U";    } }
    }
}
