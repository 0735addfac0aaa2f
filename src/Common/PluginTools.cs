/*
 * Maps a log table name and a moment to that month's table, and splits a query period into one
 * start/end pair per calendar month so each monthly table can be read with its own range. Bounds
 * left at default DateTime are filled using LogConfig: with IsReturnAll set, the range runs from
 * January 1 of DefaultStartYear to now; otherwise only one month is returned. Reversed bounds are
 * swapped, and a desc order reverses the entries of results that span several months.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace EMSLog.Common
{
    /// <summary>
    /// 简单工具类
    /// </summary>
    class PluginTools
    {
        /// <summary>
        /// 获取指定月份的表名，为传入的表名加 yyyyMM
        /// </summary>
        /// <param name="sTableName"></param>
        /// <param name="oDateTime"></param>
        /// <returns></returns>
        public static string GetMonthLogTable(string sTableName, DateTime oDateTime)
        {
            // For example, OperationLog and 5 March 2012 give OperationLog201203.
            return sTableName + oDateTime.ToString("yyyyMM");

        }

        /// <summary>
        /// 获取开始和结束时间之间的月份字典，月对应的时间始末
        /// </summary>
        /// <param name="oStartTime"></param>
        /// <param name="oEndTime"></param>
        /// <param name="sOrder"></param>
        /// <returns></returns>
        public static Dictionary<DateTime, DateTime> GetMonthDics(DateTime oStartTime, DateTime oEndTime,string sOrder)
        {
            Dictionary<DateTime, DateTime> dicDate = new Dictionary<DateTime, DateTime>();

            if (oStartTime.Equals(new DateTime()))
            {
                if (oEndTime.Equals(new DateTime()))
                {
                    // With neither bound set there is nothing to split, and null, not an empty
                    // dictionary, is returned.
                    return null;
                }
            }

            if (oStartTime.Equals(new DateTime()))
            {
                if (LogConfig.Instance.IsReturnAll)
                {
                    oStartTime = new DateTime(LogConfig.Instance.DefaultStartYear, 1, 1);
                }
                else
                {

                    // Only the month of the end time is read, from the first day of that month at
                    // midnight up to the end time itself.
                    dicDate.Add(new DateTime(oEndTime.Year, oEndTime.Month, 1), oEndTime);
                    return dicDate;
                }

            }

            if (oEndTime.Equals(new DateTime()))
            {
                if (LogConfig.Instance.IsReturnAll)
                {
                    oEndTime = DateTime.Now;
                }
                else
                {
                    // The end is midnight on the last day; GetLogSelectSql reads every end date up to
                    // 23:59:59, so that whole day is read. The month table comes from the start time.
                    dicDate.Add(oStartTime, new DateTime(oStartTime.Year, oStartTime.Month, DateTime.DaysInMonth(oStartTime.Year, oStartTime.Month)));
                    return dicDate;
                }
            }

            // Equal bounds give a single pair, and this return comes before the order is applied.
            if (oStartTime.Equals(oEndTime))
            {

                dicDate.Add(oStartTime, oEndTime);
                return dicDate;
            }

            DateTime temDate = new DateTime();

            TimeSpan ts = oEndTime - oStartTime;
            // Bounds given in reverse are swapped so the loop always walks forward.
            if (ts.TotalSeconds < 0)
            {
                temDate = oEndTime;
                oEndTime = oStartTime;
                oStartTime = temDate;
            }

            int iStartEndYearDValue = oEndTime.Year - oStartTime.Year;
            int iStartEndMonthDValue = oEndTime.Month - oStartTime.Month;

            if (iStartEndYearDValue == 0 && iStartEndMonthDValue == 0)
            {
                dicDate.Add(oStartTime, oEndTime);
                return dicDate;
            }
            else
            {
                // Months are counted inclusively: 15 Nov 2011 to 10 Feb 2012 gives 1*12 + (2-11) +
                // 1 = 4 entries, for November, December, January and February.
                int iMonthCount = iStartEndYearDValue * 12 + iStartEndMonthDValue+1;
                DateTime startTemp = oStartTime;

              

                for (int i = 0; i < iMonthCount; i++)
                {
                    if (i == 0)
                    {

                        // The first pair starts at the given start time, not at the first day of
                        // its month.
                        temDate = new DateTime(oStartTime.Year, oStartTime.Month, DateTime.DaysInMonth(oStartTime.Year, oStartTime.Month),23,59,59);
                        dicDate.Add(oStartTime, temDate);
                    }
                    else if (i == iMonthCount-1)
                    {

                        // The last pair ends at the given end time.
                        startTemp = new DateTime(oEndTime.Year, oEndTime.Month, 1, 0, 0, 0);
                        dicDate.Add(startTemp, oEndTime);
                    }
                    else
                    {
                        // startTemp begins at the start time, so the first middle pair is the
                        // month after it. Day and time are reset because AddMonths can land on a
                        // shortened day; for example, 31 January plus one month gives 28 or 29
                        // February.
                        startTemp = startTemp.AddMonths(1);

                        startTemp = new DateTime(startTemp.Year, startTemp.Month, 1, 0, 0, 0);
                        temDate = new DateTime(startTemp.Year, startTemp.Month, DateTime.DaysInMonth(startTemp.Year, startTemp.Month), 23,59,59);
                        dicDate.Add(startTemp, temDate);
                    }

                }

            


            }

            // 如果是倒叙，则把 启始时间 结束时间 键值对调整后返回
            if (dicDate.Count >0&& sOrder.ToLower() == "desc")
            {
                // Only results spanning several months reach this point; the earlier returns skip
                // the reordering. The keys are copied and reversed, and a new dictionary is filled
                // in that reversed order.
                DateTime[] keys = new DateTime[dicDate.Keys.Count];
                DateTime[] temKeys = new DateTime[dicDate.Keys.Count];

                dicDate.Keys.CopyTo(keys, 0);

                int iEnd = dicDate.Keys.Count - 1;

                for (int i=0;i<dicDate.Keys.Count;i++)
                {
                    temKeys[i] = keys[iEnd];
                    iEnd = iEnd - 1;

                }

                Dictionary< DateTime,  DateTime> dicNews = new Dictionary<DateTime, DateTime>();
                foreach (DateTime oKey in temKeys)
                {
                    dicNews.Add(oKey, dicDate[oKey]);
                }


                dicDate = dicNews;
            }


            return dicDate;
        }


    
    }
}
