/*
 * Builds an EllaVanEventFile from an AAL file name of the form server_start_end with an optional
 * fourth written-time part, where each time is a hexadecimal number passed to DWORDToTime.
 * ConvertToEllaVanFile parses the name without its directory or extension and converts the times
 * to UTC. It returns null when the name is empty, has fewer than three parts, or conversion
 * throws.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.ADA.Common.Properties;

namespace Ellavan.ADA.Common.EventFileEngine
{
    public class AALFileConverter : IEllaVanFileConverter
    {
        public EllaVanEventFile ConvertToEllaVanFile(string fileName)
        {
            EllaVanEventFile image = null;
            if (!string.IsNullOrEmpty(fileName))
            {
                try
                {
                    string strServer = string.Empty;
                    DateTime startTime = DateTime.MinValue;
                    DateTime endTime = DateTime.MinValue;
                    DateTime timeWritten = DateTime.MinValue;
                    // Dates start at DateTime.MinValue so a missing written-time part can be
                    // detected below.
                    if (ParseFileName(Path.GetFileNameWithoutExtension(fileName), ref startTime, ref endTime, ref strServer, ref timeWritten))
                    {
                        // TimeWritten falls back to the end time when the written part is absent
                        // or did not parse. For example, DC1_A_14 gives server DC1 and times from
                        // hex values 10 and 20, with TimeWritten equal to the end time.
                        image = new EllaVanEventFile
                        {
                            StartDT = startTime.ToUniversalTime(),
                            EndDT = endTime.ToUniversalTime(),
                            ComputerName = strServer,
                            FileName = Path.GetFileName(fileName),
                            FilePath = Path.GetDirectoryName(fileName),
                            TimeWritten = timeWritten == DateTime.MinValue ? endTime.ToUniversalTime() : timeWritten.ToUniversalTime()
                        };
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceInformation(Properties.Resources.STR_AAL_FILE_CONVERT_ERROR, e.ToString());
                }
            }
            return image;
        }

        /// <summary>
        /// Splits on underscores and returns false for fewer than three parts or if splitting
        /// throws, as for a null name. Parts after the fourth are ignored, and dtWritten is left
        /// unchanged when there are only three.
        /// </summary>
        public static bool ParseFileName(string strFileName, ref DateTime dtFrom, ref DateTime dtTo, ref string strServerName, ref DateTime dtWritten)
        {
            string[] arrName;
            bool result = true;
            try
            {
                strServerName = string.Empty;
                arrName = strFileName.Split(new char[1] { '_' });
                if (arrName.Length >= 3)
                {
                    strServerName = arrName[0];
                    dtFrom = GetDateTimeFromAALName(arrName[1]);
                    dtTo = GetDateTimeFromAALName(arrName[2]);
                    if (arrName.Length > 3)
                        dtWritten = GetDateTimeFromAALName(arrName[3]);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Any parse or conversion failure is swallowed and yields DateTime.MinValue, so
        /// ParseFileName still returns true for a name whose time parts are not hexadecimal.
        /// </summary>
        public static DateTime GetDateTimeFromAALName(string strName)
        {
            DateTime dtName = DateTime.MinValue;
            try
            {
                dtName = Utils.DateTimeUtils.DWORDToTime(Convert.ToUInt32(strName, 16));
            }
            catch (Exception)
            {
            }
            return dtName;
        }
    }
}
