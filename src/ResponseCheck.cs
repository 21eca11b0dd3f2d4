/*
 * Matches lines from the meter against known field labels and strips the label, leaving only the
 * value. A caller picks a Response key. StartsWith or Contains then tries each label listed for
 * that key, and on the first hit rewrites the passed string through RemoveName and returns true.
 * On no hit the string is left as it was and false is returned, so callers can test the same line
 * against several keys until one matches.
 */
using System;
using System.Collections.Generic;
namespace Valmebex.Meters.PrimeFlo
{
    public static class ResponseCheck
    {
        public enum Response
        {
            DEVICE,
            MODE,
            DATE,
            DATA,
            TIME,
            PARRECORD,
            MEASPOINT,
            OUTERDIAMETER,
            WALLTHICKNESS,
            ROUGHNESS,
            PIPEMATERIAL,
            LINING,
            MEDIUM,
            MEDIUMTEMP,
            TRANSDUCERTYPE,
            SOUNDPATH,
            TRANSDISTANCE,
            DAMPING,
            FULLSCALEVAL,
            CURRENTLOOP,
            STORAGERATE,
            PHYSICALQUANT,
            UNITOFMEASURE,
            NUMBEROFVALUES,
            ENDOFTRANS
        }


        /// <summary>
        /// Each key has one or two label variants, tried in list order, and the first variant that
        /// matches wins. DEVICE, MODE and DATA carry a leading literal backslash, since the C#
        /// escape \\ is one character. A Response member with no entry here makes both checks
        /// return false.
        /// </summary>
        static Dictionary<Response, List<string>> responses = new Dictionary<Response, List<string>>(){
            {Response.DEVICE, new List<string>{"\\DEVICE" }},
            {Response.MODE, new List<string>{"\\MODE"}},
            {Response.DATE, new List<string>{"DATE"}},
            {Response.DATA, new List<string>{"\\DATA"}},
            {Response.TIME, new List<string>{"TIME", "HEURE"}},
            {Response.PARRECORD, new List<string>{"par.record","Jeu param?tres"}},
            {Response.MEASPOINT, new List<string>{"Meas. Point No.","Point de Mesure:"}},
            {Response.OUTERDIAMETER, new List<string>{"Outer Diameter", "Diam?tre ext."}},
            {Response.WALLTHICKNESS, new List<string>{"Wall Thickness", "Epaisseur paroi"}},
            {Response.ROUGHNESS, new List<string>{"Roughness", "Rugosit?"}},
            {Response.PIPEMATERIAL, new List<string>{"Pipe Material", "Mat?riau tuyau"}},
            {Response.LINING, new List<string>{"Lining", "Rev?tement"}},
            {Response.MEDIUM, new List<string>{"Medium", "Fluide"}},
            {Response.MEDIUMTEMP, new List<string>{"Medium Temperat.", "Temp?rat. fluide"}},
            {Response.TRANSDUCERTYPE, new List<string>{"Transducer Type", "Type capteur"}},
            {Response.SOUNDPATH, new List<string>{"Sound Path", "Trajet sonique"}},
            {Response.TRANSDISTANCE, new List<string>{"Transd. Distance", "Ecart capteurs"}},
            {Response.DAMPING, new List<string>{"Damping", "Amortissement"}},
            {Response.FULLSCALEVAL, new List<string>{"Full-Scale Val.", "Limite sup plage"}},
            {Response.CURRENTLOOP, new List<string>{"Current Loop", "Mode boucle cour"}},
            {Response.STORAGERATE, new List<string>{"Storage Rate", "Taux d'enreg."}},
            {Response.PHYSICALQUANT, new List<string>{"Physic. Quant.", "Grandeur mes."}},
            {Response.UNITOFMEASURE, new List<string>{"Unit Of Measure", "Unit? de mesure"}},
            {Response.NUMBEROFVALUES, new List<string>{"Numb.Of Meas.Val", "Nomb. Val. Mes."}},
            {Response.ENDOFTRANS, new List<string>{"END OF TRANS", "FIN TRANSMISSION"}}
        };

        /// <summary>
        /// Tests whether the line begins with any label for the key, ignoring case under the
        /// invariant culture. On a match the line is replaced by the value part from RemoveName. A
        /// null line throws rather than returning false.
        /// </summary>
        public static bool StartsWith(Response responsecheck, ref string response)
        {
            List<string> strings;
            bool blnReturned = false;

            if (responses.TryGetValue(responsecheck, out strings))
            {
                foreach (string checkResponse in strings)
                {
                    if (response.StartsWith(checkResponse, StringComparison.InvariantCultureIgnoreCase))
                    {
                        response = RemoveName(checkResponse, response);
                        blnReturned = true;
                        break;
                    }
                }
            }

            return blnReturned;
        }

        public static bool Contains(Response responsecheck, ref string response)
        {
            return Contains(responsecheck, ref response, "");
        }

        /// <summary>
        /// This is a looser test than StartsWith, because the label may appear anywhere in the
        /// line. Both sides are lowered with the current culture before the substring test, and a
        /// non-empty removal is also deleted from the value.
        /// </summary>
        public static bool Contains(Response responsecheck, ref string response, string removal)
        {
            List<string> strings;
            bool blnReturned = false;

            if (responses.TryGetValue(responsecheck, out strings))
            {
                foreach (string checkResponse in strings)
                {
                    if (response.ToLower().Contains(checkResponse.ToLower()))
                    {
                        response = RemoveName(checkResponse, response, removal);
                        blnReturned = true;
                        break;
                    }
                }
            }

            return blnReturned;
        }

        private static string RemoveName(string strName, string strdata)
        {
            return RemoveName(strName, strdata, "");
        }

        /// <summary>
        /// Deletes every occurrence of the label, ignoring case, trims, then deletes
        /// removal. It then splits on ':' dropping empty pieces and rejoins them with ':', trimming
        /// every piece but the first. Example: "TIME 12:30:00" with label "TIME" gives "12:30:00".
        /// "Damping : 10 s" with removal " s" becomes ": 10", which splits to " 10" and keeps its
        /// leading space. If only colons remain, the result is empty.
        /// </summary>
        private static string RemoveName(string strName, string strdata, string removal)
        {
            string strTemp = strdata.Replace(strName, "", StringComparison.InvariantCultureIgnoreCase).Trim();

            if (removal.Length > 0)
            {
                strTemp = strTemp.Replace(removal, "");
            }

            string[] strSplit = strTemp.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

            if (strSplit.Length > 0)
            {
                string strFix = strSplit[0];

                for (int intIndex = 1; intIndex < strSplit.Length; intIndex++)
                {
                    strFix += (":" + strSplit[intIndex].Trim());
                }

                return strFix;
            }

            return string.Empty;
        }
    }
}
